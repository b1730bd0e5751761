/*
 * Declares shared enumerations: hit-test results, window animation flags, layered-window flags,
 * message filter actions and an indicator link mode.
 */
using System;

namespace VallaVio.Shared
{
  public enum HitTestResult
  {
    HTERROR = (-2),
    HTTRANSPARENT = (-1),
    HTNOWHERE = 0,
    HTCLIENT = 1,
    HTCAPTION = 2,
    HTSYSMENU = 3,
    HTGROWBOX = 4,
    /// <summary>
    /// Alias with the same value 4 as HTGROWBOX, so one switch cannot hold case labels for both.
    /// </summary>
    HTSIZE = HTGROWBOX,
    HTMENU = 5,
    HTHSCROLL = 6,
    HTVSCROLL = 7,
    HTMINBUTTON = 8,
    HTREDUCE = HTMINBUTTON,
    HTMAXBUTTON = 9,
    HTZOOM = HTMAXBUTTON,
    HTLEFT = 10,
    HTRIGHT = 11,
    HTTOP = 12,
    HTTOPLEFT = 13,
    HTTOPRIGHT = 14,
    HTBOTTOM = 15,
    HTBOTTOMLEFT = 16,
    HTBOTTOMRIGHT = 17,
    HTBORDER = 18,
    HTCLOSE = 20,
    HTHELP = 21
  }

  /// <summary>
  /// Flags values combine with bitwise OR, e.g. AW_SLIDE | AW_HOR_POSITIVE gives 0x00040001.
  /// </summary>
  [Flags]
  public enum AnimateWindowFlags
  {
    AW_ACTIVATE = 0x00020000,
    AW_BLEND = 0x00080000,
    AW_CENTER = 0x00000010,
    AW_HIDE = 0x00010000,
    AW_HOR_POSITIVE = 0x00000001,
    AW_HOR_NEGATIVE = 0x00000002,
    AW_SLIDE = 0x00040000,
    AW_VER_POSITIVE = 0x00000004,
    AW_VER_NEGATIVE = 0x00000008
  }

  [Flags]
  public enum LayeredWindowCommands
  {
    LWA_ALPHA = 0x00000002,
    LWA_COLORKEY = 0x00000001
  }

  public enum MessageFilterActions
  {
    Reset = 0,
    Allow = 1,
    Disallow = 2
  }

  public enum IndicatorLinkMode
  {
    Visible,
    Enabled
  }
}
