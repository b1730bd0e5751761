/*
 * Sends a string to another window with WM_COPYDATA. The text is copied into an unmanaged UTF-16
 * buffer, passed synchronously with SendMessage, and freed once the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaVio.Registerer
{
  static class User32
  {
    public const string LIB_NAME = "user32.dll";

    [DllImport(LIB_NAME, EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, ref CopyDataStruct lParam);

    const int WM_COPYDATA = 0x4A;

    struct CopyDataStruct
    {
      public IntPtr dwData;
      public int cbData;
      public IntPtr lpData;
    }

    public static void SendCopyData(IntPtr hwnd, int data, string str)
    {
      CopyDataStruct cds;
      cds.dwData = (IntPtr)data;
      cds.lpData = Marshal.StringToHGlobalUni(str);
      cds.cbData = str.Length * 2 + 1;
      // wParam is the target window handle itself.
      SendMessage(hwnd, WM_COPYDATA, hwnd, ref cds);
      Marshal.FreeHGlobal(cds.lpData);
    }
  }
}
