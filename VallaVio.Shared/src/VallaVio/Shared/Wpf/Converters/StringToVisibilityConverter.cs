/*
 * Maps a bound string to a Visibility in four cases. A non-string or null gives Invalid, blank
 * text gives Empty, a Regex match gives Invalid, and anything else gives NonEmpty.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace VallaVio.Shared.Wpf.Converters {
  /// <summary>
  /// Converts empty string to <see cref="Visibility.Collapsed"/> and non-empty to <see cref="Visibility.Visible"/>
  /// </summary>
  public class StringToVisibilityConverter: IValueConverter {
    public Visibility Empty { get; set; } = Visibility.Collapsed;
    /// <summary>
    /// If left unset it is Visible, the zero value of Visibility.
    /// </summary>
    public Visibility NonEmpty { get; set; }

    public Visibility Invalid { get; set; } = Visibility.Collapsed;

    public string Regex { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      string str;
      if ((str = value as string) == null)
        return Invalid;
      if (string.IsNullOrWhiteSpace(str))
        return Empty;

      // IsMatch is unanchored, so with Regex "x" the text "axe" gives Invalid and "abc" gives
      // NonEmpty.
      if (Regex != null && System.Text.RegularExpressions.Regex.IsMatch(str, Regex))
        return Invalid;

      return NonEmpty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
