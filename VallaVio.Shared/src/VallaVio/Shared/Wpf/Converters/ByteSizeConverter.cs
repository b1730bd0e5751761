/*
 * Formats byte counts for display through Shlwapi.StrFormatByteSize, optionally followed by the
 * exact count. The conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VallaVio.Shared.WinApi;

namespace VallaVio.Shared.Wpf.Converters {
  /// <summary>
  /// Less then 1024 bytes shown as is, greater - convert into KB, MB, etc.
  /// </summary>
  public class ByteSizeConverter: IValueConverter {
    public bool ShowRawBytes { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      long rawValue;
      // Only int and long are converted; any other value, null included, is returned unchanged.
      switch (value) {
        case int i:
          rawValue = i;
          break;
        case long l:
          rawValue = l;
          break;
        default:
          return value;
      }

      // The exact count is appended only when ShowRawBytes is on and the value is at least 1024.
      // For example, 2048 gives the formatted text plus " (2048 bytes)", while 500 never gets the
      // suffix.
      return !ShowRawBytes || rawValue < 1024
        ? Shlwapi.StrFormatByteSize(rawValue)
        : $"{Shlwapi.StrFormatByteSize(rawValue)} ({rawValue} bytes)";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
