/*
 * Formats DateTime values according to the chosen DateTimeType and parses edited text back into a
 * DateTime.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VallaVio.Shared.Wpf.Converters {
  public class DateTimeConverter: IValueConverter {
    public DateTimeType Type { get; set; } = DateTimeType.ShortDateTime;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      if (!(value is DateTime))
        return value;
      var date = (DateTime)value;

      // Every branch formats with CultureInfo.CurrentCulture, not the culture argument. The
      // default, ShortDateTime, falls to the last branch, whose general format gives the short
      // date followed by the long time.
      switch (Type) {
        case DateTimeType.ShortDate:
          return date.ToShortDateString();

        case DateTimeType.LongDate:
          return date.ToLongDateString();

        case DateTimeType.ShortTime:
          return date.ToShortTimeString();

        case DateTimeType.LongTime:
          return date.ToLongTimeString();

        default:
          return date.ToString(CultureInfo.CurrentCulture);
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      DateTime date;
      // Whitespace is allowed anywhere in the text. With NoCurrentDateDefault, a time-only string
      // such as "10:30" gets the date 1/1/0001 instead of today. Null or unparsable text yields
      // null.
      if (!DateTime.TryParse((string)value, CultureInfo.CurrentCulture, DateTimeStyles.AllowInnerWhite |
                                                                        DateTimeStyles.AllowLeadingWhite |
                                                                        DateTimeStyles.AllowTrailingWhite |
                                                                        DateTimeStyles.NoCurrentDateDefault, out date))
        return null;

      return date;
    }
  }
}
