using System;
using System.Windows.Input;

namespace VallaVio.Shared.Wpf.Commands
{
  /// <summary>
  /// ICommand that runs a delegate. Without a predicate it can always execute; Update raises
  /// CanExecuteChanged so bound controls query CanExecute again.
  /// </summary>
  public class RelayCommand: PropertyChanger, ICommand
  {
    private readonly Action<object> execute;
    private readonly Func<object, bool> canExecute;

    public RelayCommand(Action execute, Func<bool> canExecute = null)
      : this(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute())
    {
    }

    public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
    {
      this.execute = execute;
      this.canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public virtual bool CanExecute(object parameter)
    {
      return canExecute == null || canExecute(parameter);
    }

    public void Execute(object parameter)
    {
      execute(parameter);
    }

    public void Update()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
