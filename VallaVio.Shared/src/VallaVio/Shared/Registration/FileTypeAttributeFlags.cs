using System;

namespace VallaVio.Shared.Registration {
  /// <summary>
  /// File type attribute flags (EditFlags) of a ProgID. They travel to the helper as an integer,
  /// so the values are the helper's own.
  /// </summary>
  [Flags]
  public enum FileTypeAttributeFlags {
    None = 0,
    Exclude = 0x0001,
    Show = 0x0002,
    HasExtension = 0x0004,
    NoEdit = 0x0008,
    NoRemove = 0x0010,
    NoNewVerb = 0x0020,
    NoEditVerb = 0x0040,
    NoRemoveVerb = 0x0080,
    NoEditDesc = 0x0100,
    NoEditIcon = 0x0200,
    NoEditDflt = 0x0400,
    NoEditVerbCmd = 0x0800,
    NoEditVerbExe = 0x1000,
    NoDDE = 0x2000,
    NoEditMIME = 0x8000,
    OpenIsSafe = 0x10000,
    AlwaysUnsafe = 0x20000,
    NoRecentDocs = 0x100000,
    SafeForElevation = 0x200000,
    AlwaysUseDirectInvoke = 0x400000
  }
}
