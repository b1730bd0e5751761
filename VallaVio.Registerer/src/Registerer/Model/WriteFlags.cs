/*
 * Bit flags choosing which registration parts to process and how; All covers only the six part
 * flags, not the option flags from 0x80 upward.
 */
using System;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  [Flags]
  public enum WriteFlags
  {
    Applications = 1,
    ProgIds = 4,
    Paths = 8,
    AppInfo = 16,
    Clients = 32,
    RegisteredApps = 64,
    All = Applications | ProgIds | Paths | AppInfo | Clients | RegisteredApps,

    RemoveRegistration = 0x80,
    CurrentUserOnly = 0x100,
    RunUI = 0x200,
    UISync = 0x400,
    ViewX64 = 0x800,
    ViewX86 = 0x1000,

    ShellNotification = 0x2000
  }
}
