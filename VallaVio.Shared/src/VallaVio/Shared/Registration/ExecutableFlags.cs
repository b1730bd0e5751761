using System;
using Microsoft.Win32;

namespace VallaVio.Shared.Registration {
  /// <summary>
  /// Application flags.
  /// </summary>
  [Flags]
  public enum ExecutableFlags {

    /// <summary>
    /// Parameters should be passed in URI format.
    /// </summary>
    UseUrl = 0x1,

    /// <summary>
    /// Exclude executable from list of Open With.
    /// </summary>
    NoOpenWith = 0x2,

    /// <summary>
    /// Exclude executable from the start page.
    /// </summary>
    NoStartPage = 0x4,

  }
}
