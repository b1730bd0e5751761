using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using VallaVio.Shared.Rest;
using VallaVio.Shared.Rest.WinForms;
using Xunit;

namespace VallaVio.Tests.Rest
{
  public class ReportFormTests : IDisposable
  {
    private readonly ServiceFixture service = new ServiceFixture();
    private readonly string attachment;

    public ReportFormTests()
    {
      // The forms post their results back through the context RestApi holds, as Application.Run gives it.
      SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      // Must follow SetSynchronizationContext, so RestApi takes up the WindowsForms context just
      // installed.
      RestApi.Instance.InitSynchronizationContext();
      // The attachment lives in the fixture's folder, so the fixture's Dispose deletes it with
      // everything else.
      attachment = Path.Combine(service.Dir, "steps.log");
      File.WriteAllText(attachment, "step 1\nstep 2\n");
    }

    public void Dispose()
    {
      service.Dispose();
    }

    [Fact]
    public void CrashDialogSendsCommentExceptionAndAttachmentThenCloses()
    {
      CrashReport report = new CrashReport("Test", "Thrown by the test", CrashType.JustReport);
      // Thrown and caught here so the exception carries a real stack trace that runs through this
      // test, checked below.
      report.Exception = Catch(() => { throw new InvalidOperationException("Disk on fire"); });

      // Passing a null owner opens the dialog without a parent window; the call returns once the
      // dialog closes.
      DriveDialog<CrashReportForm>(() => RestApi.Instance.SendCrashReport(report, (IWin32Window)null), form =>
      {
        Type("tbComment", form, "Clicked Save twice");
        Attach(form);
        Find<Button>(form, "btnDone").PerformClick();
      });

      // Single fails unless exactly one report was stored; its folder holds the files data,
      // version and file0.
      string stored = service.Reports().Single();
      XElement data = XDocument.Load(Path.Combine(stored, "data")).Root;
      Assert.Equal("Clicked Save twice", data.Element("comment").Value);
      Assert.Equal("JustReport", data.Element("crash_type").Value);
      XElement exception = data.Element("exception");
      Assert.Equal("System.InvalidOperationException", exception.Attribute("type").Value);
      Assert.Equal("Disk on fire", exception.Element("message").Value);
      // The stored stack names this test because the throw ran inside it.
      Assert.Contains(nameof(CrashDialogSendsCommentExceptionAndAttachmentThenCloses), exception.Element("stack").Value);
      Assert.Equal(Assembly.GetEntryAssembly().GetName().Version.ToString(), File.ReadAllText(Path.Combine(stored, "version")));
      // file0 is the first attachment, stored byte for byte as written in the constructor.
      Assert.Equal("step 1\nstep 2\n", File.ReadAllText(Path.Combine(stored, "file0")));
    }

    [Fact]
    public void ProblemDialogKeepsOkOffWithoutCommentAndSendsTheReport()
    {
      DriveDialog<ProblemReportForm>(() => RestApi.Instance.SendProblemReport((IWin32Window)null), form =>
      {
        Button ok = Find<Button>(form, "btnOk");
        // Ok starts disabled and tracks the comment: text enables it, clearing it disables it
        // again.
        Assert.False(ok.Enabled);
        Type("tbComment", form, "Icons are missing");
        Assert.True(ok.Enabled);
        Type("tbComment", form, "");
        Assert.False(ok.Enabled);
        Type("tbComment", form, "Icons are missing");
        Attach(form);
        ok.PerformClick();
      });

      string stored = service.Reports().Single();
      XElement data = XDocument.Load(Path.Combine(stored, "data")).Root;
      // SendProblemReport sets the source itself; the test never supplies it.
      Assert.Equal("Problem Reporter", data.Element("source").Value);
      Assert.Equal("Icons are missing", data.Element("comment").Value);
      Assert.Equal("step 1\nstep 2\n", File.ReadAllText(Path.Combine(stored, "file0")));
    }

    [Fact]
    public void ReportXmlHoldsTheExceptionChainWithStacks()
    {
      CrashReport report = new CrashReport("Loader", "Load failed", CrashType.Terminate);
      report.Exception = Catch(() =>
      {
        try { throw new FileNotFoundException("settings.xml missing"); }
        catch (Exception e) { throw new ApplicationException("Cannot start", e); }
      });
      // Characters that XML must escape; parsing the built XML back has to return this exact text.
      report.Comment = "a < b & c";

      XElement root = XDocument.Parse(report.BuildXml()).Root;
      Assert.Equal(new[] { "Loader", "Load failed", "Terminate", "a < b & c" },
        new[] { "source", "message", "crash_type", "comment" }.Select(n => root.Element(n).Value));
      // The inner exception nests as an exception element inside the outer one, and the chain ends
      // at the innermost, which has no child exception.
      XElement outer = root.Element("exception");
      XElement inner = outer.Element("exception");
      Assert.Equal("Cannot start", outer.Element("message").Value);
      Assert.Equal("System.IO.FileNotFoundException", inner.Attribute("type").Value);
      Assert.Equal("settings.xml missing", inner.Element("message").Value);
      Assert.NotEmpty(inner.Element("stack").Value);
      Assert.Null(inner.Element("exception"));
    }

    /// <summary>
    /// Returns what the action throws, or null when it does not throw.
    /// </summary>
    private static Exception Catch(Action action)
    {
      try { action(); }
      catch (Exception e) { return e; }
      return null;
    }

    /// <summary>
    /// Opens the dialog modally, drives it from a timer once it is up and waits until it closes by
    /// itself.
    /// </summary>
    private static void DriveDialog<TForm>(Action open, Action<TForm> drive) where TForm : Form
    {
      // A failure inside a tick is kept and rethrown only after open returns, once the modal loop
      // has ended.
      Exception failure = null;
      // The 30 s deadline counts from the start of the call, not from when the dialog appears.
      DateTime deadline = DateTime.Now.AddSeconds(30);
      bool driven = false;
      using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
      {
        timer.Tick += (s, e) =>
        {
          // Ticks that come before the dialog exists find no form and return, leaving the next
          // tick to try again.
          TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault();
          if (form == null)
            return;
          // The dialog is driven once; later ticks only check the deadline while the dialog
          // finishes sending and closes by itself.
          if (!driven)
          {
            driven = true;
            try { drive(form); }
            catch (Exception ex) { failure = ex; form.Close(); }
          }
          else if (DateTime.Now > deadline)
          {
            failure = new TimeoutException("The dialog did not close after sending");
            form.Close();
          }
        };
        // Started before open because open blocks until the dialog closes, and the ticks must fire
        // inside that wait.
        timer.Start();
        open();
      }
      if (failure != null)
        throw new Exception("Driving the dialog failed", failure);
    }

    private static T Find<T>(Form form, string name) where T : Control
    {
      // Searches child containers too; Single throws when the name is missing or found twice.
      return (T)form.Controls.Find(name, true).Single();
    }

    private static void Type(string name, Form form, string text)
    {
      Find<TextBox>(form, name).Text = text;
    }

    /// <summary>Drops the attachment on the dialog's list, as Explorer does.</summary>
    private void Attach(Form form)
    {
      ListView list = Find<ListView>(form, "lvAttachements");
      // A FileDrop with the attachment's path, offering and choosing Link.
      DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { attachment }), 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link);
      // OnDragDrop is protected on Control, so reflection calls it on the list to run the drop
      // handling without a real drag.
      typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { drop });
      // The drop must add exactly one item, shown by file name alone.
      Assert.Equal("steps.log", list.Items.Cast<ListViewItem>().Single().Text);
    }
  }
}
