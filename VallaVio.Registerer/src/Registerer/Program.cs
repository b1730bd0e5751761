/*
 * A command-line entry point reads a registration XML file, writes or removes its registry
 * entries, optionally notifies the shell and opens the default-apps UI, and reports back to a
 * parent window. Main checks the arguments and parses an optional parent handle. Go loads the
 * file, derives hive and view from the __flags attribute, applies the model and returns an exit
 * code. Every failure message and the final "Success" are sent to the parent window when a handle
 * was given.
 */
using System;
using System.Diagnostics;
using System.IO;
using VallaVio.Registerer.Model;
using Microsoft.Win32;

namespace VallaVio.Registerer
{
  static class Program
  {
    /// <summary>
    /// These values are returned from Main as the process exit code.
    /// </summary>
    enum ExitCode
    {
      Success = 0,
      ArgumentsMissing = 1,
      FileMissing = 2,
      FileParsingError = 3,
      RegistryWriteError = 4,
      DefaultAppsUIFailed = 5,
      GeneralFailure = 6,
      PlatformNotSupported = 0xDEAD
    }

    static Process OpenUI(ApplicationDescription desc)
    {
      if (OSDetector.RunningOnWin10)
        return OpenUIWin10();

      if (OSDetector.RunningOnWinVista)
        return OpenUIVista(desc);

      return null;
    }

    static Process OpenUIWin10()
    {
      // The returned id is treated as the launched process; if no such process can be found, null
      // is returned and no wait happens.
      int processID = (int)UwpLauncher.RunUwpApp("windows.immersivecontrolpanel_cw5n1h2txyewy!microsoft.windows.immersivecontrolpanel", "page=SettingsPageAppsDefaults");

      try
      {
        return Process.GetProcessById(processID);
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// pszAppName carries the same Name that ApplicationDescription.Write stores as the
    /// RegisteredApplications value name, escaped for a URI.
    /// </summary>
    static Process OpenUIVista(ApplicationDescription desc) =>
      Process.Start(new ProcessStartInfo
      {
        FileName = Path.Combine(Environment.SystemDirectory, "control.exe"),
        Arguments = "/name Microsoft.DefaultPrograms /page pageDefaultProgram\\pageAdvancedSettings?pszAppName=" + Uri.EscapeUriString(desc.Name),
        UseShellExecute = true
      });

    /// <summary>
    /// A zero handle, the default when none was passed, makes this a no-op.
    /// </summary>
    static void NotifyParent(IntPtr hwnd, string text)
    {
      if (hwnd == IntPtr.Zero)
        return;

      User32.SendCopyData(hwnd, 0x175, text);
    }

    public static int Main(string[] args)
    {
      if (args.Length < 1)
        return (int)ExitCode.ArgumentsMissing;

      IntPtr parentHwnd = IntPtr.Zero;
      // The last argument is the parent window handle when there are at least two arguments and it
      // parses as an int, e.g. "app.xml 1234" gives handle 1234; otherwise it is ignored.
      if (args.Length > 1)
      {
        int hwnd;
        if (int.TryParse(args[args.Length - 1], out hwnd))
          parentHwnd = (IntPtr)hwnd;
      }

      string filePath = args[0];

      if (!File.Exists(filePath))
      {
        NotifyParent(parentHwnd, "File not found: " + filePath);
        return (int)ExitCode.FileMissing;
      }

      try
      {
        return (int)Go(filePath, parentHwnd);
      }
      catch (Exception ex)
      {
        NotifyParent(parentHwnd, $"[{ex.GetType().Name}]: {ex.Message}\n{ex.StackTrace}");
        return (int)ExitCode.GeneralFailure;
      }
    }

    static ExitCode Go(string dataFilePath, IntPtr parentHwnd)
    {
      ApplicationDescription res;
      WriteFlags flags;
      RegistryHive hive;
      RegistryView view;

      try
      {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        // With no resolver, external DTDs and entities referenced by the file are not fetched.
        doc.XmlResolver = null;
        doc.Load(dataFilePath);
        // A version attribute hands the whole document to the shared registration and returns,
        // skipping flags, notification and UI.
        if (doc.DocumentElement.HasAttribute("version"))
        {
          VallaVio.Shared.FileAssociations.RegisterApplication(new VallaVio.Shared.ExtensionParams(doc));
          return ExitCode.Success;
        }
        ModelLoader loader = new ModelLoader();
        loader.Load(doc.DocumentElement);
        res = loader.Result;
        flags = (WriteFlags)int.Parse(doc.DocumentElement.GetAttribute("__flags"));
      }
      catch (Exception ex)
      {
        NotifyParent(parentHwnd, ex.Message);
        return ExitCode.FileParsingError;
      }

      hive = RegistryHive.LocalMachine;
      if ((flags & WriteFlags.CurrentUserOnly) != 0)
        hive = RegistryHive.CurrentUser;

      view = RegistryView.Default;
      if ((flags & WriteFlags.ViewX64) != 0)
        view = RegistryView.Registry64;

      if ((flags & WriteFlags.ViewX86) != 0)
        view = RegistryView.Registry32;

      try
      {
        if ((flags & WriteFlags.RemoveRegistration) != 0)
          res.Remove(flags, hive, view);
        else
          res.Write(flags, hive, view);
      }
      catch (Exception ex)
      {
        NotifyParent(parentHwnd, ex.Message);
        return ExitCode.RegistryWriteError;
      }

      if (res.ProgIds.Count > 0 && ((flags & WriteFlags.ShellNotification) != 0))
        // file extensions changed
        Shell32.SHChangeNotify(Shell32.NotifyChangeEvent.AssociationChanged, Shell32.NotifyChangeFlags.IDList | Shell32.NotifyChangeFlags.FlushNoWait, IntPtr.Zero, IntPtr.Zero);

      try
      {
        if ((flags & WriteFlags.RunUI) != 0)
        {
          if (!OSDetector.RunningOnWinVista)
          {
            NotifyParent(parentHwnd, "WTF? Is this WinXP or ealier?");
            return ExitCode.PlatformNotSupported;
          }

          Process p = OpenUI(res);
          // Waiting needs a process; with UISync set but no process, the method goes on without
          // waiting.
          if ((flags & WriteFlags.UISync) != 0 && p != null)
            p.WaitForExit();
        }
      }
      catch (Exception ex)
      {
        NotifyParent(parentHwnd, ex.Message);
        return ExitCode.DefaultAppsUIFailed;
      }

      NotifyParent(parentHwnd, "Success");
      return ExitCode.Success;
    }
  }
}
