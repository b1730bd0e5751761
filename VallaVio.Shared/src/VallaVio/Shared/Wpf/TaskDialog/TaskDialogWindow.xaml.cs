using System.Windows;

namespace VallaVio.Shared.Wpf.TaskDialog
{
  /// <summary>
  /// Interaction logic for TaskDialogWindow.xaml. TaskDialogViewModel is its DataContext and fills
  /// TextBlockText and TextBoxEdit itself.
  /// </summary>
  internal partial class TaskDialogWindow: Window
  {
    public TaskDialogWindow()
    {
      InitializeComponent();
    }
  }
}
