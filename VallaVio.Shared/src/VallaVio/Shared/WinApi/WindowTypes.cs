using System;
using System.Runtime.InteropServices;

namespace VallaVio.Shared.WinApi {
  /// <summary>
  /// Result of a WM_NCHITTEST operation.
  /// </summary>
  public enum HitTestResult {

    /// <summary>
    /// Border of a window that does not have a sizing border.
    /// </summary>
    Border = 18,

    /// <summary>
    /// Lower-horizontal border of a resizable window (move the mouse to the lower-horizontal border of a window).
    /// </summary>
    BottomSizible = 15,

    /// <summary>
    /// Lower-left corner border of a resizable window (move the mouse to the lower-left corner of the window).
    /// </summary>
    BottomLeftSizible = 16,

    /// <summary>
    /// Lower-right corner border of a resizable window (move the mouse to the lower-right corner of the window).
    /// </summary>
    BottomRightSizible = 17,

    /// <summary>
    /// Title bar.
    /// </summary>
    Caption = 0x0002,

    /// <summary>
    /// In a client area.
    /// </summary>
    Client = 0x0001,

    /// <summary>
    /// In a Close button.
    /// </summary>
    CloseButton = 20,

    /// <summary>
    /// On the screen background or on a dividing line between windows.
    /// </summary>
    Error = -2,

    /// <summary>
    /// In a size box (same as SizeBox).
    /// </summary>
    GrowBox = 4,

    /// <summary>
    /// In a Help button.
    /// </summary>
    HelpButton = 21,

    /// <summary>
    /// Horizontal scroll bar.
    /// </summary>
    HorizontalScrollbar = 6,

    /// <summary>
    /// Left-sizing border (move the mouse to the left-sizing border of a resizable window).
    /// </summary>
    LeftSizible = 10,

    /// <summary>
    /// In a menu.
    /// </summary>
    Menu = 5,

    /// <summary>
    /// In a Maximize button.
    /// </summary>
    MaximizeButton = 9,

    /// <summary>
    /// In a Minimize button.
    /// </summary>
    MinimizeButton = 8,

    /// <summary>
    /// Out of the window.
    /// </summary>
    Nowhere = 0,

    /// <summary>
    /// Right-sizing border (move the mouse to the right-sizing border of a resizable window).
    /// </summary>
    RightSizible = 11,

    /// <summary>
    /// In a size box.
    /// </summary>
    SizeBox = 4,

    /// <summary>
    /// In a System menu or a Close button in a child window.
    /// </summary>
    SystemMenu = 3,

    /// <summary>
    /// Upper-horizontal border of a window (move the mouse to the upper-horizontal border of a window).
    /// </summary>
    Top = 12,

    /// <summary>
    /// Upper-left corner border of a window.
    /// </summary>
    TopLeft = 13,

    /// <summary>
    /// Upper-right corner border of a window.
    /// </summary>
    TopRight = 14,

    /// <summary>
    /// Transparent (the point is covered by another window of the same thread).
    /// </summary>
    Transparent = -1,

    /// <summary>
    /// Vertical scroll bar.
    /// </summary>
    VerticalScrollbar = 7

  }

  /// <summary>
  /// WM_NCCALCSIZE message params.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct NcCalcSizeParams {

    /// <summary>
    /// Array of bounds.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public User32.Rect[] rgrc;

    /// <summary>
    /// Pointer to update (a WindowPos).
    /// </summary>
    public IntPtr lppos;

  }

  /// <summary>
  /// Window proc callback.
  /// </summary>
  /// <param name="hw">Window handle</param>
  /// <param name="uMsg">Message</param>
  /// <param name="wParam">Message-dependent</param>
  /// <param name="lParam">Message-dependent</param>
  /// <returns>Message-dependent</returns>
  public delegate int WindowProcDelegate(IntPtr hw, IntPtr uMsg, IntPtr wParam, IntPtr lParam);

  /// <summary>
  /// Windows theme.
  /// </summary>
  public enum WindowsThemeType {
    /// <summary>
    /// Light theme.
    /// </summary>
    Light = 0,

    /// <summary>
    /// Dark theme.
    /// </summary>
    Dark,

    /// <summary>
    /// Can't detect the theme.
    /// </summary>
    Unknown,

  }
}
