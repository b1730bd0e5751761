/*
 * Describes one executable and writes or removes its two registry entries, both keyed by the
 * executable's file name: the App Paths entry and the Applications entry. The write and remove
 * methods come in matching pairs that take the same root key. Each write step runs only for the
 * properties that are set or the flags that are on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using VallaVio.Registerer.Values;

namespace VallaVio.Registerer.Model
{
  /// <summary>
  /// Bit flags combined with |; WritePaths checks UseUrl, and WriteApplications checks the other
  /// two.
  /// </summary>
  [Flags]
  public enum ExecutableFlags
  {
    UseUrl = 1,
    NoOpenWith = 2,
    NoStartPage = 4
  }
  
  public class ExecutableDescription
  {
    public ExecutableDescription(ApplicationDescription description)
    {
      Description = description;
    }

    public ApplicationDescription Description { get; }
    /// <summary>
    /// Only each item's Extension string is used here; it becomes an empty-valued name under the
    /// SupportedTypes subkey.
    /// </summary>
    public List<FileExtension> SupportedTypes { get; } = new List<FileExtension>();
    public string PathExtensions { get; set; }
    public ExecutableFlags Flags { get; set; }
    public IResource DefaultIcon { get; set; }
    public IString FriendlyAppName { get; set; }
    public IResource TaskbarGroupIcon { get; set; }

    public void WritePaths(RegistryKey root)
    {
      using (RegistryKey matchingKey = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths", true))
      {
        using (RegistryKey executableKey = matchingKey.CreateOrOpen(Description.ExeName, true))
        {
          // The unnamed default value holds the executable's full path.
          executableKey.SetValue("", Description.AppPath, RegistryValueKind.String);

          // A blank or whitespace-only PathExtensions counts as unset, and Path then falls back to
          // the folder of AppPath, e.g. C:\Tools\app.exe gives C:\Tools.
          if (String.IsNullOrWhiteSpace(PathExtensions))
            executableKey.SetValue("Path", System.IO.Path.GetDirectoryName(Description.AppPath));
          else
            executableKey.SetValue("Path", PathExtensions);

          if ((Flags & ExecutableFlags.UseUrl) != 0)
            executableKey.SetValue("UseURL", 1, RegistryValueKind.DWord);
        }
      }
    }

    public void WriteApplications(RegistryKey root)
    {
      using (RegistryKey matchingKey = root.CreateOrOpen("Applications", true))
      {
        using (RegistryKey executableKey = matchingKey.CreateOrOpen(Description.ExeName, true))
        {
          if (DefaultIcon != null)
          {
            using (RegistryKey defaultIcon = executableKey.CreateSubKey("DefaultIcon"))
              DefaultIcon.Write(defaultIcon, "");
          }

          if (FriendlyAppName != null)
            FriendlyAppName.Write(executableKey, "FriendlyAppName");

          if (SupportedTypes.Count > 0)
          {
            using (RegistryKey subKey = executableKey.CreateSubKey("SupportedTypes"))
            {
              foreach (var extension in SupportedTypes)
                subKey.SetValue(extension.Extension,  "", RegistryValueKind.String);
            }
          }

          // These markers are empty strings whose presence alone matters; clearing a flag later
          // does not delete a value left by an earlier write, because nothing here removes values.
          if ((Flags & ExecutableFlags.NoOpenWith) != 0)
            executableKey.SetValue("NoOpenWith", "", RegistryValueKind.String);

          if ((Flags & ExecutableFlags.NoStartPage) != 0)
            executableKey.SetValue("NoStartPage", "", RegistryValueKind.String);

          if (TaskbarGroupIcon != null)
          {
            using(RegistryKey icon = executableKey.CreateSubKey("TaskbarGroupIcon"))
              TaskbarGroupIcon.Write(icon, "");
          }
        }
      }
    }

    public void RemovePaths(RegistryKey root)
    {
      using (RegistryKey matchingKey = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths", true))
      {
        // With false, a missing entry is not an error, but DeleteSubKey still throws if the entry
        // has subkeys, unlike RemoveApplications, which deletes the whole tree.
        matchingKey.DeleteSubKey(Description.ExeName, false);
      }
    }

    public void RemoveApplications(RegistryKey root)
    {
      using (RegistryKey matchingKey = root.CreateOrOpen("Applications", true))
      {
        matchingKey.DeleteSubKeyTree(Description.ExeName, false);
      }
    }
  }
}
