/*
 * Adds a hotkey to the relay command. The hotkey text is kept as set and parsed into a KeyGesture
 * through HotkeyParser.ParseGesture. Both are exposed for binding; the text is what HotkeyParser
 * shows on a MenuItem.
 */
using System;
using System.Windows.Input;

namespace VallaVio.Shared.Wpf.Commands {
  public class HotkeyRelayCommand: RelayCommand, IHotkeyCommand {
    private string hotkey;
    private KeyGesture hotkeyGesture;

    public HotkeyRelayCommand(Action executeAction, Func<bool> canExecuteFunc = null) : base(executeAction, canExecuteFunc) { }

    public HotkeyRelayCommand(Action<object> executeAction, Func<object, bool> canExecuteFunc = null) : base(executeAction, canExecuteFunc) { }

    public string Hotkey {
      get { return hotkey; }
      set {
        hotkey = value;
        // Parsing happens at assignment, so a bad string throws ArgumentException from the setter.
        // Null or empty clears the gesture.
        hotkeyGesture = string.IsNullOrEmpty(value) ? null : HotkeyParser.ParseGesture(value);
        OnPropertyChanged(nameof(Hotkey));
        OnPropertyChanged(nameof(HotkeyGesture));
      }
    }

    public KeyGesture HotkeyGesture => hotkeyGesture;
  }
}
