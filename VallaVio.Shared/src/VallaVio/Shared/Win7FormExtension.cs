using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  /// <summary>
  /// Progress on a form's taskbar button (Windows 7 and later); does nothing where there is no such
  /// taskbar.
  /// </summary>
  public static class Win7FormExtension
  {
    public enum ThumbnailProgressState
    {
      NoProgress = 0,
      Indeterminate = 0x1,
      Normal = 0x2,
      Error = 0x4,
      Paused = 0x8
    }

    [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList3
    {
      // ITaskbarList
      void HrInit();
      void AddTab(IntPtr hwnd);
      void DeleteTab(IntPtr hwnd);
      void ActivateTab(IntPtr hwnd);
      void SetActiveAlt(IntPtr hwnd);
      // ITaskbarList2
      void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
      // ITaskbarList3 (only the members used here; the rest of the table follows them)
      void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);
      void SetProgressState(IntPtr hwnd, ThumbnailProgressState state);
    }

    [ComImport, Guid("56fdf344-fd6d-11d0-958a-006097c9a090"), ClassInterface(ClassInterfaceType.None)]
    private class TaskbarList
    {
    }

    private static ITaskbarList3 taskbar;

    private static ITaskbarList3 Taskbar
    {
      get
      {
        if (taskbar == null && Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1))
        {
          taskbar = (ITaskbarList3)new TaskbarList();
          taskbar.HrInit();
        }

        return taskbar;
      }
    }

    public static void SetTaskbarProgressState(this Form form, ThumbnailProgressState state)
    {
      Taskbar?.SetProgressState(form.Handle, state);
    }

    public static void SetTaskbarProgressValue(this Form form, ulong completed, ulong total)
    {
      Taskbar?.SetProgressValue(form.Handle, completed, total);
    }
  }
}
