using System;
using System.Runtime.InteropServices;

namespace TrayIcons;

/// <summary>
/// Windows versions TrayIcon asks for: Vista or later, and Windows 7 or later (where
/// Shell_NotifyIconGetRect exists). Both are false where the platform is not Windows NT.
/// </summary>
internal static class OsVersion{private static bool At(int major,int minor){OperatingSystem os=Environment.OSVersion;return os.Platform==PlatformID.Win32NT&&os.Version>=new Version(major,minor);}
public static bool IsVistaOrLater(){return At(6,0);}
public static bool IsWindows7OrLater(){return At(6,1);}}

/// <summary>
/// ChangeWindowMessageFilter (Vista or later): lets a message through to an elevated process.
/// </summary>
internal static class WindowMessageFilter{[DllImport("user32.dll",EntryPoint="ChangeWindowMessageFilter",SetLastError=true)]
[return:MarshalAs(UnmanagedType.Bool)]private static extern bool ChangeWindowMessageFilter(uint message,uint flag);
public static bool Change(int message,int flag){return ChangeWindowMessageFilter((uint)message,(uint)flag);}}

internal static class MessageConstants{public const int MSGFLT_ADD=1;}

/// <summary>
/// Found here before WinForms' internal NativeMethods.
/// </summary>
internal static class NativeMethods{/// <summary>A RECT: left, top, right, bottom.</summary>
[StructLayout(LayoutKind.Sequential)]public struct Rect{public int left;public int top;public int right;public int bottom;}}
