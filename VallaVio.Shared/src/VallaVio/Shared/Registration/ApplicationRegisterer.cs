/*
 * Registers or unregisters the application by handing its description to a separate helper
 * program. The element built by app.Save, with the flags added, is written to a temporary file.
 * The helper in the application's directory is then started elevated, with that file's path and an
 * optional window handle as arguments. Run blocks until the helper exits and maps its exit code to
 * a message, where null means success. The registration classes in this namespace build the XML
 * pieces through their Save methods.
 */
using System;
using System.Diagnostics;
using System.IO;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class ApplicationRegisterer
  {
    private readonly App app;

    public ApplicationRegisterer(App app)
    {
      this.app = app;
    }

    // return null without errors
    public string Run(RegistrationFlags flags = RegistrationFlags.Default, IntPtr hwnd = default(IntPtr))
    {
      // RemoveRegistration cannot be combined with RunUI; since Default includes RunUI, passing
      // RemoveRegistration | Default throws here.
      if ((flags & RegistrationFlags.RemoveRegistration) != 0 && (flags & RegistrationFlags.RunUI) != 0)
        throw new ArgumentException("Unable to open UI while removing registration.", nameof(flags));

      // The registry view flags are set below from the process bitness, so callers may not pass
      // them.
      if ((flags & (RegistrationFlags.ViewX64 | RegistrationFlags.ViewX86)) != 0)
        throw new ArgumentException("Registry virtualization flags are ONLY for internal use.");

      if (Environment.Is64BitProcess)
        flags |= RegistrationFlags.ViewX64;
      else
        flags |= RegistrationFlags.ViewX86;

      // The whole application description, plus the flags as an integer attribute, travels to the
      // helper through a temporary XML file, made once the description is built.
      NanoXmlElement xml = app.Save("app");
      xml.AddAttribute("__flags", (int) flags);
      string tempFileName = Path.GetTempFileName();
      new NanoXmlDocument(xml).WriteXml(tempFileName);

      // BaseDirectory ends with a separator, so GetDirectoryName returns that directory itself:
      // C:\app\ becomes C:\app.
      ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "VallaVio.Registerer.exe"));
      startInfo.Arguments = "\"" + tempFileName + "\"";
      // The window handle is passed as a second quoted argument, written as its decimal value.
      if (hwnd != IntPtr.Zero)
        startInfo.Arguments += " \"" + hwnd + "\"";
      startInfo.UseShellExecute = true;
      startInfo.WindowStyle = ProcessWindowStyle.Hidden;
      startInfo.CreateNoWindow = true;
      // With UseShellExecute, the runas verb asks for elevation; if elevation is refused, Start
      // throws and that exception's message is returned.
      startInfo.Verb = "runas";

      Process process = new Process {StartInfo = startInfo};

      try
      {
        process.Start();
        process.WaitForExit();
        return ResolveExitCode(process.ExitCode);
      }
      catch(Exception ex)
      {
        // Any failure to start or wait is returned as the message rather than thrown.
        return ex.Message;
      }
      finally
      {
        // The temporary file is removed whatever the outcome; a failed delete is ignored.
        process.Dispose();
        try
        {
          File.Delete(tempFileName);
        }
        catch { }
      }
    }

    /// <summary>
    /// Exit code 0 maps to null, which Run treats as success; unknown codes put the number into the
    /// text.
    /// </summary>
    private static string ResolveExitCode(int code)
    {
      switch(code)
      {
        case 0: return null;
        case 1: return "Unable to run, arguments missing.";
        case 2: return "Registration data file missing.";
        case 3: return "Registratio data file parsing failed.";
        case 4: return "Registry write failed.";
        case 5: return "Failed to show Default Applications UI.";
        case 6: return "General failure.";
        case 0xDEAD: return "Windows version is not supported.";
        default: return $"Unknown error, exit code: {code}.";
      }
    }

    /// <summary>
    /// Default combines All (0x7D) with RunUI, UISync and ShellNotification, giving 0x267D.
    /// </summary>
    [Flags]
    public enum RegistrationFlags
    {
      Applications = 0x0001,
      ProgIds      = 0x0004,
      Paths        = 0x0008,
      AppInfo      = 0x0010,
      Clients      = 0x0020,
      RegisteredApps = 0x0040,
      All          = Applications | ProgIds | Paths | AppInfo | Clients | RegisteredApps,
      Default = All | RunUI | UISync | ShellNotification,

      RemoveRegistration = 0x0080,
      CurrentUserOnly = 0x0100,
      RunUI = 0x0200,
      UISync = 0x0400,
      ViewX64 = 0x0800,
      ViewX86 = 0x1000,

      ShellNotification = 0x2000
    }
  }
}
