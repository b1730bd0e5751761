/*
 * Gives menu items a hotkey command and turns hotkey text into WPF key gestures. Attaching an
 * IHotkeyCommand to a MenuItem through the Command attached property sets the item's Command and
 * shows the command's Hotkey string as its gesture text. ParseGesture is a separate path that
 * HotkeyRelayCommand uses to turn a string such as "Ctrl+S" into a KeyGesture.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaVio.Shared.Wpf.Commands {
  public static class HotkeyParser {
    public static readonly DependencyProperty CommandProperty
      = DependencyProperty.RegisterAttached("Command", typeof(IHotkeyCommand), typeof(HotkeyParser), new PropertyMetadata(PropertyChangedCallback));

    /// <summary>
    /// Short aliases for modifiers. The enum parse is tried first and ignores case; lookups in this
    /// dictionary are case-sensitive, so "ctrl" is rejected.
    /// </summary>
    private static readonly Dictionary<string, ModifierKeys> MODIFIERS = new Dictionary<string, ModifierKeys> {
      {"Ctrl", ModifierKeys.Control},
      {"Win", ModifierKeys.Windows}
    };

    /// <summary>
    /// Symbols and short names for keys. They are tried only after the Key enum parse fails, and
    /// are matched against the part as typed, without the digit prefix.
    /// </summary>
    private static readonly Dictionary<string, Key> KEYS = new Dictionary<string, Key> {
      {"↑", Key.Up},
      {"↓", Key.Down},
      {"←", Key.Left},
      {"→", Key.Right},
      {"*", Key.Multiply},
      {"/", Key.Divide},
      {"-", Key.Subtract},
      {"+", Key.Add},
      {"Del", Key.Delete},
      {"Esc", Key.Escape},
      {"PgDn", Key.Next},
      {"PgUp", Key.Prior}
    };

    #region Property
    /// <summary>
    /// Runs on each assignment of the attached property, so the Hotkey text is copied once per
    /// assignment. InputGestureText only displays that text. Null clears both the command and the
    /// text.
    /// </summary>
    private static void PropertyChangedCallback(DependencyObject target, DependencyPropertyChangedEventArgs args) {
      var menuItem = target as MenuItem;
      if (menuItem == null)
        throw new NotSupportedException("HotkeyParser.Command can be attached only to MenuItem");

      var hotkeyCommand = args.NewValue as IHotkeyCommand;
      if (hotkeyCommand == null) {
        menuItem.Command = null;
        menuItem.InputGestureText = null;
        return;
      }

      menuItem.Command = hotkeyCommand;
      menuItem.InputGestureText = hotkeyCommand.Hotkey;
    }

    public static void SetCommand(DependencyObject target, IHotkeyCommand value) {
      target.SetValue(CommandProperty, value);
    }

    public static IHotkeyCommand GetCommand(DependencyObject target) {
      return (IHotkeyCommand)target.GetValue(CommandProperty);
    }
    #endregion

    public static KeyGesture ParseGesture(string value) {
      // Splitting a lone "+" would give two empty parts, so it is kept whole and is then found in
      // KEYS as Key.Add.
      var buf = value == "+"
        ? new[] { "+" } // handle plus as special case
        : value.Split('+');

      var key = Key.None;
      var modifiers = ModifierKeys.None;

      foreach (var x in buf) {
        // A failed parse resets key to None, so the key must be the last part. "Ctrl+S" works,
        // while "S+Ctrl" ends with no key and throws. A digit is the top-row key: "1" is D1.
        var name = x.Length == 1 && char.IsDigit(x[0]) ? "D" + x : x;
        if (!Enum.TryParse(name, true, out key) && !KEYS.TryGetValue(x, out key)) {
          ModifierKeys modifier;

          if (Enum.TryParse(x, true, out modifier) || MODIFIERS.TryGetValue(x, out modifier))
            modifiers |= modifier;
          else
            throw new ArgumentException("Invalid key or modifier key: " + x);
        }
      }

      if (key == Key.None)
        throw new ArgumentException("Key is missing ni KeyGesture: " + value);

      return new KeyGesture(key, modifiers);
    }
  }
}
