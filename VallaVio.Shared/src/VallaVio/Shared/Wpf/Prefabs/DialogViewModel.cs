/*
 * Base for view models of modal dialogs. A subclass calls SetupWindow to attach its window,
 * position it and become its DataContext; Start then shows the window modally. The Commit and
 * Cancel commands set DialogResult, which closes the window and becomes the value Start returns.
 */
using System.Windows;
using VallaVio.Shared.Wpf.Commands;

namespace VallaVio.Shared.Wpf.Prefabs {
  public abstract class DialogViewModel<TWindow> : PropertyChanger where TWindow : Window {
    protected DialogViewModel() {
      CommandCommit = new RelayCommand(CommandCommit_Execute, CommandCommit_Update);
      CommandCancel = new RelayCommand(CommandCancel_Execute);
    }

    /// <summary>
    /// Must run before Start, which otherwise reads a null Window. Without an owner, the dialog
    /// gets a taskbar entry and is centred on screen.
    /// </summary>
    protected void SetupWindow(TWindow window, Window ownerWindow) {
      Window = window;
      if (ownerWindow == null) {
        window.ShowInTaskbar = true;
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      } else {
        window.Owner = ownerWindow;
        window.ShowInTaskbar = false;
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      }

      window.DataContext = this;
    }

    #region Properties
    public TWindow Window { get; private set; }
    #endregion

    #region Methods
    public bool Start() {
      // Closing the window by other means leaves DialogResult unset, and ShowDialog then returns
      // false.
      return Window.ShowDialog().Value;
    }
    #endregion

    #region Commands
    public RelayCommand CommandCommit { get; }
    public RelayCommand CommandCancel { get; }

    private void CommandCancel_Execute() {
      OnCancel();
    }

    private void CommandCommit_Execute() {
      OnCommit();
    }

    protected virtual void OnCancel() {
      Window.DialogResult = false;
    }

    protected virtual void OnCommit() {
      Window.DialogResult = true;
    }

    protected virtual bool CanCommit() { return true; }
    private bool CommandCommit_Update() { return CanCommit(); }
    #endregion
  }
}
