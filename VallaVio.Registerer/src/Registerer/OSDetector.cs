/*
 * Reports whether the process sees Windows NT version 10.0 or later, or 6.0 or later, from
 * Environment.OSVersion.
 */
using System;

namespace VallaVio.Registerer
{
  static class OSDetector
  {
    public static bool RunningOnWin10 => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.CompareTo(new Version(10, 0)) >= 0;

    public static bool RunningOnWinVista => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.CompareTo(new Version(6, 0)) >= 0;
  }
}
