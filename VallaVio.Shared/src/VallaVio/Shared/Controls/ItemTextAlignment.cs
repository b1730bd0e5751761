using System;

namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Text alignment in a cell or header: one horizontal and one vertical flag combined.
  /// </summary>
  [Flags]
  public enum ItemTextAlignment {
    HorizontalLeft = 0x1,
    HorizontalCenter = 0x2,
    HorizontalRight = 0x4,
    VerticalTop = 0x10,
    VerticalCenter = 0x20,
    VerticalBottom = 0x40
  }
}
