namespace VallaVio.Shared
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Launches a store app through the COM activation manager.
  /// </summary>
  internal class UwpLauncher
  {
    public enum ActivateOptions
    {
      None = 0x00000000, // No flags set
      DesignMode = 0x00000001, // The application is being activated for design mode, and thus will not be able to
      // create an immersive window. Window creation must be done by design tools which
      // load the necessary components by communicating with a designer-specified service on
      // the site chain established on the activation manager.  The splash screen normally
      // shown when an application is activated will also not appear.  Most activations 
      // will not use this flag.
      NoErrorUI = 0x00000002, // Do not show an error dialog if the app fails to activate.                                
      NoSplashScreen = 0x00000004, // Do not show the splash screen when activating the app.
    }

    // Provides a way to activate a Windows Store app
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IApplicationActivationManager
    {
      // Activates the specified immersive application
      IntPtr ActivateApplication(
        [In] string appUserModelId,
        [In] string arguments,
        [In] ActivateOptions options,
        out uint processId);

      // Activates the specific immersive application to be launched for handling a file
      IntPtr ActivateForFile(
        [In] string appUserModelId,
        [In] IntPtr itemArray,
        [In] string verb,
        out uint processId);

      // Activates the specific immersive application to be launched for handling a protocol
      IntPtr ActivateForProtocol(
        [In] string appUserModelId,
        [In] IntPtr itemArray,
        out uint processId);
    }

    /// <summary>
    /// COM class whose instances implement the activation interface; creating one with new makes
    /// the runtime instantiate the COM object.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    internal class ApplicationActivationManager : IApplicationActivationManager
    {
      // Activates the specified immersive application
      [MethodImpl(MethodImplOptions.InternalCall)]
      public extern IntPtr ActivateApplication(
        [In] string appUserModelId,
        [In] string arguments,
        [In] ActivateOptions options,
        out uint processId);

      // Activates the specific immersive application to be launched for handling a file
      [MethodImpl(MethodImplOptions.InternalCall)]
      public extern IntPtr ActivateForFile(
        [In] string appUserModelId,
        [In] IntPtr itemArray,
        [In] string verb,
        out uint processId);

      // Activates the specific immersive application to be launched for handling a protocol
      [MethodImpl(MethodImplOptions.InternalCall)]
      public extern IntPtr ActivateForProtocol(
        [In] string appUserModelId,
        [In] IntPtr itemArray,
        out uint processId);
    }

    /// <summary>
    /// Starts the app named by its application user model ID with optional arguments and default
    /// options; the returned result and process ID are ignored.
    /// </summary>
    public static void RunUwpApp(string appUserModelId, string args = null)
    {
      ApplicationActivationManager appActiveManager = new ApplicationActivationManager();
      appActiveManager.ActivateApplication(appUserModelId, args, ActivateOptions.None, out uint pid);
    }
  }
}
