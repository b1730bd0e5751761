using System;
using VallaVio.NanoXml;
using Microsoft.Win32;

namespace VallaVio.Shared.Registration {
  /// <summary>
  /// ProgID flags.
  /// </summary>
  [Flags]
  public enum ProgIdFlags {

    /// <summary>
    /// Shortcut ProgID.
    /// </summary>
    IsShortcut = 0x1,

    /// <summary>
    /// Never show the file extension.
    /// </summary>
    NeverShowExt = 0x2,

    /// <summary>
    /// Hide it from "Open With" lists.
    /// </summary>
    NoOpenWith = 0x4

  }
}
