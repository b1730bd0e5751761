using System;

namespace VallaVio.Shared.Controls {
  /// <summary>
  /// User actions with particular item.
  /// </summary>
  [Flags]
  public enum ListItemRenderFlags {

    /// <summary>
    /// Item is hovered by cursor.
    /// </summary>
    Hovered = 0x1,

    /// <summary>
    /// Item is selected.
    /// </summary>
    Selected = 0x2,

    /// <summary>
    /// Item is focused.
    /// </summary>
    Focused = 0x4,

    /// <summary>
    /// Item is pressed by left mouse button.
    /// </summary>
    Pressed = 0x8,

  }
}
