/*
 * Joins the items of any IEnumerable into one display string. Anything that is not enumerable,
 * null included, shows ErrorText. The conversion is one-way.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace VallaVio.Shared.Wpf.Converters {
  public class EnumerableToStringConverter: IValueConverter {
    public string EmptyText { get; set; } = "<empty>";
    public string ErrorText { get; set; } = "n/a";
    public string Delimiter { get; set; } = ", ";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      var enumerable = value as IEnumerable;
      if (enumerable == null)
        return ErrorText;

      var sb = new StringBuilder();
      // A string is itself enumerable, so "ab" becomes "a, b". The delimiter is added only once
      // some text exists, so items with empty text add nothing: "" followed by "x" gives "x", and
      // all-empty items give EmptyText.
      foreach (var item in enumerable) {
        if (sb.Length > 0)
          sb.Append(Delimiter);
        sb.Append(item);
      }

      if (sb.Length == 0)
        return EmptyText;

      return sb.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
