/*
 * Declares the Shell32 SHChangeNotify function through P/Invoke, with enums for its arguments, so
 * the shell can be told that items or file associations changed. Event values are bits that can be
 * combined. The low byte of the flags, masked by Type, selects how item1 and item2 are read, and
 * Flush makes the call wait until the notification is handled.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaVio.Registerer
{
  internal static class Shell32
  {
    [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
    public static extern void SHChangeNotify(
        NotifyChangeEvent e,
        NotifyChangeFlags flags,
        IntPtr item1,
        IntPtr item2
    );

    [Flags]
    public enum NotifyChangeEvent : uint
    {
      RenameItem = 0x00000001,
      Create = 0x00000002,
      Delete = 0x00000004,
      MakeDir = 0x00000008,
      RemoveDir = 0x00000010,
      MediaInserted = 0x00000020,
      MediaRemoved = 0x00000040,
      DriveRemoved = 0x00000080,
      DriveAdded = 0x00000100,
      NetShare = 0x00000200,
      NetUnshare = 0x00000400,
      AttributesChanged = 0x00000800,
      UpdateDir = 0x00001000,
      UpdateItem = 0x00002000,
      ServerDisconnected = 0x00004000,
      UpdateImage = 0x00008000,
      DriveAddGUI = 0x00010000,
      RenameDir = 0x00020000,
      Freespace = 0x00040000,
      ExtendedEvent = 0x04000000,
      AssociationChanged = 0x08000000,
      DiskEvents = 0x0002381F,
      GlobalEvents = 0x0C0581E0,
      AllEvents = 0x7FFFFFFF,
      Interrupt = 0x80000000
    }

    [Flags]
    public enum NotifyChangeFlags
    {
      /// <summary>
      /// IDList is 0, so with no other type bits set both item arguments are read as item ID lists.
      /// </summary>
      IDList = 0,
      PathAnsi = 1,
      PrinterAnsi = 2,
      Dword = 3,
      PathWChar = 5,
      PrinterWChar = 6,
      Type = 0xFF,
      Flush = 0x1000,
      FlushNoWait = 0x3000,
    }
  }
}
