/*
 * Crash variant of the report view model: it creates a CrashReportWindow for the given report and,
 * after a failed send, offers Try again, Close or Cancel in a task dialog. Try again retries,
 * Cancel returns to the reporter, and Close stops sending and closes the window.
 */
using System.Windows;
using VallaVio.Shared.Wpf.TaskDialog;

namespace VallaVio.Shared.Rest.WPF
{
  internal class CrashReportViewModel: BaseReportViewModel<CrashReportWindow>
  {
    public CrashReportViewModel(CrashReport report, Window ownerWindow): base(report)
    {
      SetupWindow(new CrashReportWindow(), ownerWindow);
    }

    protected override bool ShowSendError(string error)
    {
      // The Close button's detail names what closing leads to, matching Window_Closed: exit for
      // Terminate, restart or exit for AllowRestart depending on DoRestart, and otherwise just
      // closing the reporter.
      string noRetry;
      switch (Report.CrashType)
      {
        case CrashType.Terminate:
          noRetry = "Exit application";
          break;

        case CrashType.AllowRestart:
          if (DoRestart)
            noRetry = "Restart application";
          else
            noRetry = "Exit application";
          break;

        default:
          noRetry = "Close reporter";
          break;
      }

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
            Text = "Close",
            Details = noRetry + " without sending the report",
            Result = TaskDialogResult.Close
          },
          new TaskDialogButton
          {
            Text = "Cancel",
            Details = "Return to reporter",
            Result = TaskDialogResult.Cancel
          }
        }
      };

      switch (dialog.ShowDialog(Window))
      {
        case TaskDialogResult.Retry:
          return true;

        case TaskDialogResult.Cancel:
          return false;

        // Close and any result other than Retry or Cancel turn sending off and close the window.
        default:
          DoSendReport = false;
          Window.Close();
          return false;
      }
    }
  }
}
