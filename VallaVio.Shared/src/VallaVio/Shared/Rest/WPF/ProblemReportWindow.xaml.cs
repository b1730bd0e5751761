/*
 * Code-behind for the problem report window; the constructor only loads its XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace VallaVio.Shared.Rest.WPF
{
  /// <summary>
  /// Interaction logic for ProblemReportWindow.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  internal partial class ProblemReportWindow: Window
  {
    public ProblemReportWindow()
    {
      InitializeComponent();
    }
  }
}
