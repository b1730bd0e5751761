using System.Windows;

namespace VallaVio.Shared.Rest.WPF
{
  /// <summary>
  /// Interaction logic for CrashReportWindow.xaml
  /// </summary>
  internal partial class CrashReportWindow: Window
  {
    /// <summary>
    /// Must keep a TextBox named "comment", which SetupWindow looks up for drag handling.
    /// </summary>
    public CrashReportWindow()
    {
      InitializeComponent();
    }
  }
}
