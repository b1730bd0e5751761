/*
 * Holds everything registered for one application and writes or removes it in a registry hive the
 * caller chooses. Write and Remove take the same steps in the same order, and each step runs only
 * when its WriteFlags bit is set. The steps are: the executable's application entries and every
 * ProgId under Software\Classes, then the executable's path entries, the default app info, each
 * client, and finally the Software\RegisteredApplications value named after Name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class ApplicationDescription
  {
    public string Company { get; set; }
    public string Description { get; set; }
    public string Name { get; set; }
    public string AppPath { get; set; }

    /// <summary>
    /// File name part of AppPath, e.g. C:\Apps\viewer.exe gives viewer.exe.
    /// </summary>
    public string ExeName => Path.GetFileName(AppPath);

    public ExecutableDescription Executable { get; set; }

    public List<ProgId> ProgIds { get; } = new List<ProgId>();

    public DefaultAppInfo AppInfo { get; set; }

    public List<Client> Clients { get; } = new List<Client>();

    /// <summary>
    /// Only the local-machine and current-user hives are accepted; view selects the 32- or 64-bit
    /// registry when it is not Default.
    /// </summary>
    public void Write(WriteFlags flags, RegistryHive hive, RegistryView view = RegistryView.Default)
    {
      if (hive != RegistryHive.LocalMachine && hive != RegistryHive.CurrentUser)
        throw new System.ArgumentException("Invalid or unsupported root.", nameof(hive));

      using (RegistryKey key = RegistryKey.OpenBaseKey(hive, view))
      {
        using (var classesKey = key.OpenSubKey("Software\\Classes", true))
        {
          if ((flags & WriteFlags.Applications) != 0)
            Executable.WriteApplications(classesKey);

          if ((flags & WriteFlags.ProgIds) != 0)
            foreach (var progId in ProgIds)
              progId.Write(classesKey);
        }

        if ((flags & WriteFlags.Paths) != 0)
          Executable.WritePaths(key);

        // The capabilities node that RegisteredApplications points to is AppInfo when present,
        // else the first client written; it is picked whether or not the AppInfo flag is set.
        ICapabilityWriter lastNode = AppInfo;

        if (AppInfo != null && (flags & WriteFlags.AppInfo) != 0)
          AppInfo.Write(key);

        if ((flags & WriteFlags.Clients) != 0)
          foreach (Client client in Clients)
          {
            client.Write(key);
            if (lastNode == null)
              lastNode = client;
          }

        // The value name is Name and its data is the capabilities key path relative to the hive
        // root, e.g. Software\Clients\<type>\<Name>\Capabilities for a client.
        if (lastNode != null && (flags & WriteFlags.RegisteredApps) != 0)
          using (RegistryKey registeredApps = key.OpenSubKey("Software\\RegisteredApplications", true))
            registeredApps.SetValue(Name, lastNode.CapabilitiesPath, RegistryValueKind.String);
      }
    }

    /// <summary>
    /// Undoes Write step by step; lastNode is computed the same way only to decide whether the
    /// RegisteredApplications value named Name is deleted, and a missing value is ignored.
    /// </summary>
    public void Remove(WriteFlags flags, RegistryHive hive, RegistryView view = RegistryView.Default)
    {
      if (hive != RegistryHive.LocalMachine && hive != RegistryHive.CurrentUser)
        throw new System.ArgumentException("Invalid or unsupported root.", nameof(hive));

      using (RegistryKey key = RegistryKey.OpenBaseKey(hive, view))
      {
        using (var classesKey = key.OpenSubKey("Software\\Classes", true))
        {
          if ((flags & WriteFlags.Applications) != 0)
            Executable.RemoveApplications(classesKey);

          if ((flags & WriteFlags.ProgIds) != 0)
            foreach (var progId in ProgIds)
              progId.Remove(classesKey);
        }

        if ((flags & WriteFlags.Paths) != 0)
          Executable.RemovePaths(key);

        ICapabilityWriter lastNode = AppInfo;

        if (AppInfo != null && (flags & WriteFlags.AppInfo) != 0)
          AppInfo.Remove(key);

        if ((flags & WriteFlags.Clients) != 0)
          foreach (Client client in Clients)
          {
            client.Remove(key);
            if (lastNode == null)
              lastNode = client;
          }

        if (lastNode != null && (flags & WriteFlags.RegisteredApps) != 0)
          using (RegistryKey registeredApps = key.OpenSubKey("Software\\RegisteredApplications", true))
            registeredApps.DeleteValue(Name, false);
      }
    }
  }
}
