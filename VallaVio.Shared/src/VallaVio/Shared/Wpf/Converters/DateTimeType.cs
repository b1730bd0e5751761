/*
 * Names the date and time display formats, long and short.
 */
namespace VallaVio.Shared.Wpf.Converters
{
  public enum DateTimeType
  {
    LongDate,
    LongTime,
    ShortDate,
    ShortTime,
    ShortDateTime
  }
}
