/*
 * A relay command whose caption is recomputed from a callback each time CanExecute runs, raising a
 * change notification only when the text differs.
 */
using System;

namespace VallaVio.Shared.Wpf.Commands
{
  public class NamedRelayCommand: RelayCommand
  {
    private string header;
    private Func<string> getHeaderFunc;
    private Func<object, string> getHeaderFuncEx;

    public NamedRelayCommand(Action executeAction, Func<string> getHeaderFunc, Func<bool> canExecuteFunc = null): base(executeAction, canExecuteFunc)
    {
      this.getHeaderFunc = getHeaderFunc;
    }

    public NamedRelayCommand(Action<object> executeAction, Func<object, string> getHeaderFunc, Func<object, bool> canExecuteFunc = null): base(executeAction, canExecuteFunc)
    {
      this.getHeaderFuncEx = getHeaderFunc;
    }

    public string Header
    {
      get { return header; }
      private set
      {
        if (header == value)
          return;

        header = value;
        OnPropertyChanged(nameof(Header));
      }
    }

    /// <summary>
    /// Only one header callback is set, depending on which constructor was used; the parameter form
    /// receives the command parameter.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
      if (getHeaderFunc != null)
        Header = getHeaderFunc();
      else if (getHeaderFuncEx != null)
        Header = getHeaderFuncEx(parameter);

      return base.CanExecute(parameter);
    }
  }
}
