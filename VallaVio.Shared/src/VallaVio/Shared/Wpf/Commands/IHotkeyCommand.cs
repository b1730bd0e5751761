/*
 * A command contract that also exposes a hotkey as text and as a gesture.
 */
using System.Windows.Input;

namespace VallaVio.Shared.Wpf.Commands
{
  public interface IHotkeyCommand: ICommand
  {
    string Hotkey { get; }
    KeyGesture HotkeyGesture { get; }
  }
}
