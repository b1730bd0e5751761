/*
 * Writes Windows registry entries that register an application, its file extensions and its URL
 * protocols from ExtensionParams. RegisterApplication writes a Capabilities key under
 * Software\company\app that maps each extension and protocol to its tag. It then lists that key
 * under RegisteredApplications and calls RegisterExtensions. RegisterExtensions creates a class
 * key per tag under HKEY_CLASSES_ROOT whose open command runs Path on the file. With
 * registerDefault set, it also makes each extension and protocol point to the application.
 */
namespace VallaVio.Shared
{
  using System;
  using Microsoft.Win32;

  internal static class FileAssociations
  {
    public static void RegisterApplication(ExtensionParams e)
    {
      // From Windows 8 (version 6.2) on, the keys go under the current user; on older systems they
      // go under the local machine. ReadWriteSubTree opens the key writable.
      using (RegistryKey root = (RunningOnWin8 ? Registry.CurrentUser : Registry.LocalMachine).OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree))
      {
        RegistryKey key;

        // The company and application keys are closed at once, while Capabilities stays open in
        // key until the Close below.
        using (RegistryKey company = root.CreateSubKey(e.CompanyShort))
        using (RegistryKey application = company.CreateSubKey(e.AppShort))
          key = application.CreateSubKey("Capabilities");
        
        key.SetValue("ApplicationDescription", e.AppLong);

        if (e.Extensions.Count > 0)
        {
          using (RegistryKey sub = key.CreateSubKey("FileAssociations"))
          {
            for (int i = 0; i < e.Extensions.Count; i++)
              sub.SetValue(e.Extensions[i].Ext, e.Extensions[i].Tag);
          }
        }

        if (e.Protocols.Count > 0)
        {
          using (RegistryKey sub = key.CreateSubKey("UrlAssociations"))
          {
            for (int i = 0; i < e.Protocols.Count; i++)
              sub.SetValue(e.Protocols[i].Ext, e.Protocols[i].Tag);
          }
        }
        key.Close();

        // The value points to the Capabilities path relative to the same root key chosen above.
        using (key = root.OpenSubKey("RegisteredApplications", true))
          key.SetValue(e.AppShort, @"Software\" + e.CompanyShort + @"\" + e.AppShort + @"\Capabilities");
      }

      // With registerDefault false, existing defaults for the extensions are left unchanged.
      RegisterExtensions(e, false);
    }

    private static void RegisterExtension(Extension ext, ExtensionParams e)
    {
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ext.Tag))
      {
        key.SetValue("", e.AppLong);

        using (RegistryKey sub = key.CreateSubKey("Application"))
        {
          sub.SetValue("ApplicationCompany", e.CompanyLong);
          sub.SetValue("ApplicationDescription", e.AppLong);
        }

        using (RegistryKey sub = key.CreateSubKey("shell"))
        {
          sub.SetValue("", "open");

          using (RegistryKey open = sub.CreateSubKey("open"))
          using (RegistryKey command = open.CreateSubKey("command"))
            command.SetValue("", "\"" + e.Path + "\" \"%1\"");
        }
      }
    }

    private static void RegisterExtensionDefault(Extension ext)
    {
      // Setting the extension key's default value to the tag makes this application the default
      // handler.
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ext.Ext))
        key.SetValue("", ext.Tag);
    }

    private static void RegisterProtocolDefault(Extension ext, ExtensionParams e)
    {
      // The protocol key itself gets the open command, without a separate class key.
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ext.Ext))
      using (RegistryKey sub = key.CreateSubKey("shell"))
      {
        sub.SetValue("", "open");

        using (RegistryKey open = sub.CreateSubKey("open"))
        using (RegistryKey command = open.CreateSubKey("command"))
          command.SetValue("", "\"" + e.Path + "\" \"%1\"");
      }
    }

    public static void RegisterExtensions(ExtensionParams e, bool registerDefault = false)
    {
      // Only consecutive repeats of a tag are skipped, so tags A, A, B register A once, but A, B,
      // A write A twice. last carries into the protocol loop, so a first protocol sharing the last
      // extension's tag is skipped. Defaults are still written for every entry because that
      // happens before the check.
      string last = null;
      for (int i = 0; i < e.Extensions.Count; i++)
      {
        Extension ext = e.Extensions[i];

        if (registerDefault)
          RegisterExtensionDefault(ext);

        if (ext.Tag == last)
          continue;

        last = ext.Tag;
        RegisterExtension(ext, e);
      }
                
      for (int i = 0; i < e.Protocols.Count; i++)
      {
        Extension ext = e.Protocols[i];

        if (registerDefault)
          RegisterProtocolDefault(ext, e);
        
        if (ext.Tag == last)
          continue;

        last = ext.Tag;
        RegisterExtension(ext, e);
      }
    }

    public static bool RunningOnWin10
    {
      get
      {
        // The check needs the NT platform and a version of 10.0 or higher; CompareTo on Version
        // orders by major, then minor.
        return
          Environment.OSVersion.Platform == PlatformID.Win32NT &&
          Environment.OSVersion.Version.CompareTo(new Version(10, 0)) >= 0;
      }
    }

    public static bool RunningOnWin8
    {
      get
      {
        return
          Environment.OSVersion.Platform == PlatformID.Win32NT &&
          Environment.OSVersion.Version.CompareTo(new Version(6, 2)) >= 0;
      }
    }

    public static bool RunningOnWinVista
    {
      get
      {
        return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.CompareTo(new Version(6, 0)) >= 0;
      }
    }
  }
}
