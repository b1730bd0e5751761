using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TrayIcons;
using Xunit;

namespace VallaVio.Tests.Tray
{
  public class TrayIconTests
  {
    /// <summary>
    /// The icon's callback message id, the same value the log shows as callback=0x0800.
    /// </summary>
    const int Callback = 0x0800;

    /// <summary>The owner form as the program has it: its WndProc hands messages to the icon.</summary>
    class OwnerForm : Form
    {
      public TrayIcon Tray;

      protected override void WndProc(ref Message m)
      {
        // Messages the icon does not handle go on to the form's own handling.
        if (Tray == null || !Tray.ProcessWindowMessage(ref m))
          base.WndProc(ref m);
      }

      /// <summary>
      /// Calls WndProc directly instead of queueing, so the icon's reaction is done by the next
      /// line of the test.
      /// </summary>
      public void Post(int msg, int wParam, int lParam)
      {
        Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
        WndProc(ref m);
      }
    }

    static OwnerForm Owner(bool vista = false)
    {
      var form = new OwnerForm();
      form.Tray = new TrayIcon { OwnerForm = form, IconText = "VallaVio tray" };
      // Under Mono the platform is not Windows NT: this takes the Vista path as Windows would.
      if (vista)
        typeof(TrayIcon).GetField("isVistaOrLater", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form.Tray, true);
      // Creates the handle, so Handle is valid for Post and for the icon's calls.
      form.CreateControl();
      return form;
    }

    [Fact]
    public void ShowsTheIconAndTheBalloon()
    {
      using (OwnerForm form = Owner())
      {
        // All three calls sit in one capture, so the log holds the add, the modify and the delete
        // together.
        string log = StubLog.Capture(() =>
        {
          form.Tray.IconVisible = true;
          form.Tray.ShowBalloon("Caption", "Balloon text", BalloonIcon.Warning);
          form.Tray.IconVisible = false;
        });

        Assert.Contains("Shell_NotifyIcon Add id=", log);
        // The legacy Modify names the icon by window and id, as the bare Add did, not by GUID.
        Assert.Contains("flags=0x07 callback=0x0800 tip=\"VallaVio tray\"", log);
        Assert.Contains("title=\"Caption\" info=\"Balloon text\" infoFlags=0xA2", log);
        Assert.Contains("Shell_NotifyIcon Delete", log);
      }
    }

    [Fact]
    public void ReaddsTheIconOnTheVistaPathWhenTheTaskbarRestarts()
    {
      using (OwnerForm form = Owner(vista: true))
      {
        form.Tray.IconVisible = true;
        // TaskbarCreatedMessage is a private static field; registered window message ids lie in
        // 0xC000 through 0xFFFF.
        int taskbarCreated = (int)typeof(TrayIcon).GetField("TaskbarCreatedMessage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.InRange(taskbarCreated, 0xC000, 0xFFFF);

        // On the Vista path this message adds the icon again, sends SetVersion and keeps the tip
        // text.
        string log = StubLog.Capture(() => form.Post(taskbarCreated, 0, 0));

        Assert.Contains("Shell_NotifyIcon Add", log);
        Assert.Contains("Shell_NotifyIcon SetVersion", log);
        Assert.Contains("tip=\"VallaVio tray\"", log);
      }
    }

    [Fact]
    public void RaisesClickAndOpensTheContextMenu()
    {
      using (OwnerForm form = Owner())
      using (var menu = new ContextMenuStrip())
      {
        menu.Items.Add("Exit");
        form.Tray.ContextMenu = menu;
        MouseButtons clicked = MouseButtons.None;
        form.Tray.AddMouseClick((s, e) => clicked = e.Button);
        form.Show();

        // lParam carries the mouse message; this value is the one the icon turns into a left
        // click.
        form.Post(Callback, 0, 0x0202);
        Assert.Equal(MouseButtons.Left, clicked);

        // This value opens the context menu, after SetForegroundWindow is called; DoEvents lets
        // the menu show.
        string log = StubLog.Capture(() => form.Post(Callback, 0, 0x0205));
        Application.DoEvents();
        Assert.True(menu.Visible);
        Assert.Contains("SetForegroundWindow", log);
        Assert.Equal(MouseButtons.Right, clicked);
        // The user picks an item: under Mono only this path, not Close(), lets go of the keyboard
        // capture that the open menu holds, which later message loops would still use.
        menu.Items[0].PerformClick();
        Assert.False(menu.Visible);

        // A double-click swallows the click of the button-up that follows it.
        clicked = MouseButtons.None;
        form.Post(Callback, 0, 0x0203);
        form.Post(Callback, 0, 0x0202);
        Assert.Equal(MouseButtons.None, clicked);
      }
    }

    [Fact]
    public void ShowsTheHintWindowAtThePopupPoint()
    {
      using (OwnerForm form = Owner(vista: true))
      {
        form.Tray.ShowDefaultTips = false;
        form.Tray.HintText = "Hint for the tray icon";
        form.Show();

        // wParam packs x in its low 16 bits and y in its high 16 bits, so (300 << 16) | 100 gives
        // the point (100, 300).
        form.Post(Callback, (300 << 16) | 100, 0x0406);
        Application.DoEvents();

        var hint = (Form)typeof(TrayIcon).GetField("hintWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.Tray);
        Assert.True(hint.Visible);
        Assert.True(form.Tray.IsHintShowing);
        SizeF text;
        using (Graphics g = hint.CreateGraphics())
          text = g.MeasureString("Hint for the tray icon", SystemFonts.DefaultFont, 0, StringFormat.GenericTypographic);
        // The hint is the measured text plus 8 pixels each way, with its left at x 100 and its
        // bottom at y 300; text 120 by 14 would give a 128 by 22 window at (100, 278).
        var size = new Size((int)text.Width + 8, (int)text.Height + 8);
        Assert.Equal(new Rectangle(new Point(100, 300 - size.Height), size), hint.Bounds);

        // This value hides the hint again and clears IsHintShowing.
        form.Post(Callback, 0, 0x0407);
        Assert.False(hint.Visible);
        Assert.False(form.Tray.IsHintShowing);

        // The next popup builds a new window in place of this one.
        form.Post(Callback, (300 << 16) | 100, 0x0406);
        Assert.True(hint.IsDisposed);
      }
    }

    [Fact]
    public void ACustomHintGoesToItsHandler()
    {
      using (OwnerForm form = Owner(vista: true))
      {
        form.Tray.ShowDefaultTips = false;
        // With a custom hint no window is built; the handler gets the popup point instead.
        form.Tray.UseCustomHint = true;
        Point shown = Point.Empty;
        form.Tray.AddHintShown((s, e) => shown = e.GetLocation());

        form.Post(Callback, (300 << 16) | 100, 0x0406);
        // UpdateHintPosition raises the handler with the stored point, which must be (100, 300)
        // decoded from wParam.
        form.Tray.UpdateHintPosition();

        Assert.Equal(new Point(100, 300), shown);
        Assert.True(form.Tray.IsHintShowing);
      }
    }

    [Fact]
    public void IconTextMustFitTheTipBuffer()
    {
      var tray = new TrayIcon();
      string text = new string('x', 128);

      // 128 characters do not fit the tip, so the setter throws; 127 is the longest length it
      // accepts.
      Assert.Throws<ArgumentOutOfRangeException>(() => tray.IconText = text);
      tray.IconText = text.Substring(1);
      Assert.Equal(127, tray.IconText.Length);

      tray.TrimLongText = true;
      tray.IconText = text;
      // With TrimLongText the text is cut to 124 characters plus three dots, 127 in all.
      Assert.Equal(new string('x', 124) + "...", tray.IconText);
    }
  }
}
