/*
 * Launches a packaged app by its application user model ID through the Windows
 * ApplicationActivationManager COM object and returns the new process ID. The nested interface
 * mirrors the native COM methods, and the ComImport class binds them through runtime-provided
 * extern stubs. RunUwpApp creates that object and makes one ActivateApplication call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VallaVio.Registerer
{
  class UwpLauncher
  {
    /// <summary>
    /// Bit flags for the options argument, so values can be combined, for example NoErrorUI |
    /// NoSplashScreen gives 0x6.
    /// </summary>
    public enum ActivateOptions
    {
      None = 0x00000000,
      DesignMode = 0x00000001,
      NoErrorUI = 0x00000002,
      NoSplashScreen = 0x00000004,
    }

    /// <summary>
    /// COM interface declarations; the method order must match the native vtable.
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IApplicationActivationManager
    {
      IntPtr ActivateApplication([In] String appUserModelId, [In] String arguments, [In] ActivateOptions options, out uint processId);
      IntPtr ActivateForFile([In] String appUserModelId, [In] IntPtr itemArray, [In] String verb, out uint processId);
      IntPtr ActivateForProtocol([In] String appUserModelId, [In] IntPtr itemArray, out uint processId);
    }

    /// <summary>
    /// Constructing this class with new makes the runtime create the COM object registered under
    /// this CLSID.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    internal class ApplicationActivationManager : IApplicationActivationManager
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
      public extern IntPtr ActivateApplication([In] String appUserModelId, [In] String arguments, [In] ActivateOptions options, out uint processId);

      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
      public extern IntPtr ActivateForFile([In] String appUserModelId, [In] IntPtr itemArray, [In] String verb, out uint processId);

      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
      public extern IntPtr ActivateForProtocol([In] String appUserModelId, [In] IntPtr itemArray, out uint processId);
    }

    /// <summary>
    /// The returned HRESULT is ignored. On failure processId may stay 0, and the caller then gets
    /// null from GetProcessById.
    /// </summary>
    public static uint RunUwpApp(string appUserModelId, string args = null)
    {
      ApplicationActivationManager aam = new ApplicationActivationManager();
      // With ActivateOptions.None, neither NoErrorUI nor NoSplashScreen is set, so the system may
      // show its error UI and the app's splash screen.
      aam.ActivateApplication(appUserModelId, args, ActivateOptions.None, out uint processId);
      return processId;
    }
  }
}
