/*
 * Icons and results for task dialogs; the results are bit flags, so several can be combined.
 */
using System;

namespace VallaVio.Shared.Wpf.TaskDialog
{
  public enum TaskDialogIcon
  {
    None,
    Information,
    Ok,
    Pause,
    Question,
    Stop,
    Unable,
    Warning
  }

  [Flags]
  public enum TaskDialogResult
  {
    None = 0x0,
    OK = 0x01,
    Yes = 0x02,
    Retry = 0x04,
    No = 0x08,
    Cancel = 0x10,
    Close = 0x20,
    Custom = 0x40
  }
}
