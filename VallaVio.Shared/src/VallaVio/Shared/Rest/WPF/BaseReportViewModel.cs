/*
 * Drives a report window: it wires up the window's events, collects dropped files as attachments
 * under a total size cap, and sends the report when the window closes. The commit command, the
 * cancel command and a plain window close all pass through Window_Closing. That handler cancels
 * the close, sends on a worker task, and closes again once the send succeeds or sending is turned
 * off. Subclasses build the window through SetupWindow and decide in ShowSendError whether a
 * failed send is retried. After the window closes, the crash type decides whether the process
 * keeps running, restarts or is killed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VallaVio.Shared.Wpf;
using VallaVio.Shared.Wpf.Commands;
using VallaVio.Shared.Wpf.TaskDialog;

namespace VallaVio.Shared.Rest.WPF
{
  internal abstract class BaseReportViewModel<TWindow>: PropertyChanger where TWindow: Window
  {
    private readonly CrashReport report;

    /// <summary>
    /// Cap on the summed size of all attachments: 10 * 1024 * 1024 = 10,485,760 bytes.
    /// </summary>
    private const int MAX_SIZE = 10 * 1024 * 1024;

    /// <summary>
    /// Running byte total of accepted attachments; it only grows, since nothing here removes an
    /// attachment.
    /// </summary>
    private int filesSize = 0;
    private bool isBusy = false;
    private bool doSendReport = true;
    /// <summary>
    /// While true, closing the window sends the report first. It is cleared by cancel, by a
    /// successful send, or by a subclass giving up after a failure.
    /// </summary>
    private bool doRestart = true;
    /// <summary>
    /// Set for the whole send-and-retry loop in Window_Closing, so a second close request does not
    /// start a parallel send.
    /// </summary>
    private bool isSending = false;
    /// <summary>
    /// Paths accepted by AttachFile, kept for duplicate checks and binding; each one is also added
    /// to report.Attachments.
    /// </summary>
    private ObservableCollection<string> attachments = new ObservableCollection<string>();

    protected BaseReportViewModel(CrashReport report)
    {
      this.report = report;

      // The commit caption is produced by CommandCommit_GetHeader from the crash type and the two
      // flags.
      CommandCommit = new NamedRelayCommand(CommandCommit_Execute, CommandCommit_GetHeader, CommandCommit_Update);
      CommandShowReport = new RelayCommand(CommandShowReport_Execute, CommandShowReport_Update);
      CommandCancel = new RelayCommand(CommandCancel_Execute);
    }

    protected void SetupWindow(TWindow window, Window ownerWindow)
    {
      // A missing owner falls back to the application's main window.
      if (ownerWindow == null)
        ownerWindow = Application.Current.MainWindow;

      Window = window;

      window.Owner = ownerWindow;
      window.DataContext = this;
      window.Drop += Window_Drop;
      window.DragOver += Window_DragOver;
      window.Closing += Window_Closing;
      window.Closed += Window_Closed;
      window.Loaded += Window_Loaded;

      // Only a TextBox named comment gets this hook; if the window has none, the step is skipped.
      if (window.FindName("comment") is TextBox comment)
        comment.PreviewDragOver += TextBox_PreviewDragOver;
    }

    private void TextBox_PreviewDragOver(object sender, DragEventArgs e)
    {
      // Marking the preview event handled keeps the comment box from processing file drags itself.
      e.Handled = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Window.ChangeWindowLong(WindowLongFlags.RemoveIcon);
    }

    private async void Window_Closing(object sender, CancelEventArgs e)
    {
      // With sending off, the close goes ahead untouched; this is how the second Close call below
      // and the cancel command get through.
      if (!doSendReport)
        return;

      // Closing is cancelled first. The window closes only after a successful send or when the
      // user gives up. A close asked for while a send runs leaves that send to finish.
      e.Cancel = true;
      if (isSending)
        return;
      isSending = true;

      // prevent problems with Invoke
      await Task.Yield();

      // Retries until a send returns no error. ShowSendError returning false ends the loop and
      // leaves the window open, unless the subclass has closed it.
      while (true)
      {
        string error = await Task.Run(SendReport);

        if (error == null)
          break;

        if (!ShowSendError(error))
        {
          isSending = false;
          return;
        }
      }

      doSendReport = false;
      Window.Close();
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      // JustReport leaves the process running. AllowRestart requests a restart only while
      // doRestart is set. In every other case, and after a restart request, the current process is
      // killed.
      switch (report.CrashType)
      {
        case CrashType.JustReport:
          return;

        case CrashType.AllowRestart:
          if (doRestart)
            RestApi.Instance.Identity.RestartApp();
          break;
      }
      Process.GetCurrentProcess().Kill();
    }

    private void Window_DragOver(object sender, DragEventArgs e)
    {
      // Drops are accepted only as file lists and only while the report is still to be sent, with
      // Copy as the effect.
      if (!DoSendReport || !e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effects = DragDropEffects.None;
      else
        e.Effects = DragDropEffects.Copy;
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
      if (!DoSendReport || !e.Data.GetDataPresent(DataFormats.FileDrop))
        return;

      List<string> errors = new List<string>();

      string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
      foreach (string file in files)
      {
        string error = AttachFile(file);
        if (error != null)
          errors.Add(file + " - " + error);
      }

      // Per-file failures are gathered so that one warning lists them all, one line per file.
      if (errors.Count == 0)
        return;

      TaskDialog.ShowMessageBox(Window,
        "Attachments",
        "Some of files can't be attached.",
        string.Join("\n", errors),
        TaskDialogIcon.Warning,
        TaskDialogResult.OK
      );
    }

    public TWindow Window { get; private set; }

    public CrashReport Report
    {
      get { return report; }
    }

    /// <summary>
    /// Returns null when the file is attached, otherwise a message. Paths are compared as exact
    /// strings. Example: with 6 MiB already attached, a 5 MiB file gives 11 MiB, which is above the
    /// cap, so it is refused and the total stays at 6 MiB.
    /// </summary>
    public string AttachFile(string path)
    {
      if (attachments.Contains(path))
        return "File is already attached.";

      long length;

      try
      {
        // A missing or unreadable file throws here, and the exception's message becomes the
        // result.
        length = new FileInfo(path).Length;
      }
      catch (Exception e)
      {
        return e.Message;
      }

      long newSize = filesSize + length;
      if (newSize > MAX_SIZE)
        return "File is too large to be attached.";

      // newSize never exceeds MAX_SIZE here, so the cast to int cannot overflow.
      filesSize = (int)newSize;
      OnPropertyChanged(nameof(FilesSize));

      attachments.Add(path);
      // The path goes into both the bound list and the report itself.
      report.Attachments.Add(path);

      return null;
    }


    public bool DoSendReport
    {
      get { return doSendReport; }
      set
      {
        doSendReport = value;
        OnPropertyChanged(nameof(DoSendReport));
        // The commands are refreshed because the commit caption depends on this flag.
        CommandCommit.Update();
        CommandShowReport.Update();
      }
    }

    public bool CanRestart
    {
      get { return report.CrashType == CrashType.AllowRestart; }
    }

    public bool DoRestart
    {
      get { return doRestart; }
      set
      {
        doRestart = value;
        OnPropertyChanged(nameof(DoRestart));
        CommandCommit.Update();
      }
    }

    public string Comment
    {
      get { return report.Comment; }
      set
      {
        report.Comment = value;
        OnPropertyChanged(nameof(Comment));
        CommandCommit.Update();
      }
    }

    public bool IsBusy
    {
      get { return isBusy; }
      private set
      {
        // IsIdle is derived from isBusy, so it is announced together with IsBusy.
        isBusy = value;
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(IsIdle));
      }
    }

    public bool IsIdle
    {
      get { return !isBusy; }
    }

    public string AppName
    {
      get { return RestApi.Instance.Identity.AppName; }
    }

    public int FilesSize
    {
      get { return filesSize; }
    }

    public int MaxFilesSize
    {
      get { return MAX_SIZE; }
    }

    public IList<string> Attachments
    {
      get { return attachments; }
    }

    /// <summary>
    /// Runs report.SendReport on a worker thread and turns any exception into its message, so the
    /// caller gets null on success and text on failure.
    /// </summary>
    private async Task<string> SendReport()
    {
      try
      {
        IsBusy = true;

        return await Task.Run(report.SendReport);
      }
      catch (Exception e)
      {
        return e.Message;
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// Called after a failed send with the error text. Returning true retries and returning false
    /// stops the send loop. An implementation may also clear DoSendReport and close the window
    /// itself.
    /// </summary>
    protected abstract bool ShowSendError(string error);


    public NamedRelayCommand CommandCommit { get; }
    public RelayCommand CommandCancel { get; }
    public RelayCommand CommandShowReport { get; }

    /// <summary>
    /// The base always enables commit; subclasses may add conditions.
    /// </summary>
    protected virtual bool CommandCommit_Update()
    {
      return true;
    }

    /// <summary>
    /// Examples: AllowRestart with doRestart and sending on gives "Send &amp; Restart".
    /// AllowRestart without doRestart falls through to "Exit". Terminate gives "Send &amp; Exit" or
    /// "Exit". Any other type gives "Send &amp; Close" or "Close".
    /// </summary>
    private string CommandCommit_GetHeader()
    {
      switch (report.CrashType)
      {
        case CrashType.Terminate:
          break;

        case CrashType.AllowRestart:
          if (doRestart)
            return doSendReport ? "Send & Restart" : "Restart";
          break;

        default:
          return doSendReport ? "Send & Close" : "Close";
      }
      return doSendReport ? "Send & Exit" : "Exit";
    }

    /// <summary>
    /// Only closes the window; the sending happens in Window_Closing.
    /// </summary>
    private void CommandCommit_Execute()
    {
      Window.Close();
    }

    protected virtual bool CommandShowReport_Update()
    {
      return true;
    }

    /// <summary>
    /// Shows the report on a worker thread, with IsBusy set while it runs.
    /// </summary>
    private async void CommandShowReport_Execute()
    {
      try
      {
        IsBusy = true;

        await Task.Run(report.ShowReport);
      }
      finally
      {
        IsBusy = false;
      }
    }

    private void CommandCancel_Execute()
    {
      // Clearing the field first makes Window_Closing let the close through without sending.
      doSendReport = false;
      Window.Close();
    }
  }
}
