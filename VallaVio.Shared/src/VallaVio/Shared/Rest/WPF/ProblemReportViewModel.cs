/*
 * User-started problem report: it builds a JustReport crash report, so closing never ends the
 * process, and shows it in a ProblemReportWindow. Failed sends get the same retry, cancel or close
 * choices as the crash reporter.
 */
using System.Windows;
using VallaVio.Shared.Wpf.TaskDialog;

namespace VallaVio.Shared.Rest.WPF
{
  internal class ProblemReportViewModel: BaseReportViewModel<ProblemReportWindow>
  {
    public ProblemReportViewModel(Window ownerWindow): base(new CrashReport("User", "User problem report", CrashType.JustReport))
    {
      SetupWindow(new ProblemReportWindow(), ownerWindow);
    }

    protected override bool ShowSendError(string error)
    {
      TaskDialog dialog = new TaskDialog
      {
        Title = "Failed to Send the Report",
        Instruction = "The attempt to send the report has failed.",
        Text = error,
        Icon = TaskDialogIcon.Unable,
        Buttons =
        {
          new TaskDialogButton
          {
            Text = "Try again",
            Details = "Try to send the report again",
            Result = TaskDialogResult.Retry
          },
          new TaskDialogButton
          {
            Text = "Cancel",
            Details = "Return to reporter",
            Result = TaskDialogResult.Cancel
          },
          new TaskDialogButton
          {
            Text = "Close",
            Details = "Close the reporter without sending the report",
            Result = TaskDialogResult.Close
          }
        }
      };

      switch (dialog.ShowDialog(Window))
      {
        case TaskDialogResult.Retry:
          return true;

        case TaskDialogResult.Cancel:
          return false;

        // Any result other than Retry or Cancel stops sending and closes the reporter.
        default:
          DoSendReport = false;
          Window.Close();
          return false;
      }
    }

    /// <summary>
    /// Commit stays disabled until the comment holds some non-whitespace text, so a report without
    /// a description cannot be sent.
    /// </summary>
    protected override bool CommandCommit_Update()
    {
      return !string.IsNullOrWhiteSpace(Comment);
    }
  }
}
