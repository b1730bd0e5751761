/*
 * Writes a Capabilities subkey that maps file extensions and URL protocols to ProgId names, plus
 * the application's name, description and icon when an application is attached.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class Capabilities
  {
    public ApplicationDescription Description { get; set; }

    public void Write(RegistryKey root)
    {
      using (RegistryKey capabilities = root.CreateSubKey("Capabilities"))
      {
        // Each value is named by the extension or protocol and holds the owning ProgId's Name; an
        // empty list creates no subkey.
        if (FileAssociations.Count > 0)
          using (RegistryKey assoc = capabilities.CreateOrOpen("FileAssociations"))
            foreach (FileExtension extension in FileAssociations)
              assoc.SetValue(extension.Extension, extension.ProgId.Name, RegistryValueKind.String);

        if (UrlAssociations.Count > 0)
          using (RegistryKey urlAssoc = capabilities.CreateOrOpen("URLAssociations"))
            foreach (Protocol proto in UrlAssociations)
              urlAssoc.SetValue(proto.Name, proto.ProgId.Name, RegistryValueKind.String);

        if (Description != null)
        {
          capabilities.SetValue("ApplicationDescription", Description.Description, RegistryValueKind.String);
          capabilities.SetValue("ApplicationName", Description.Name, RegistryValueKind.String);

          if (Description.Executable.DefaultIcon != null)
            Description.Executable.DefaultIcon.Write(capabilities, "ApplicationIcon");
          else
            capabilities.SetValue("ApplicationIcon", Description.AppPath + ",0");
        }
      }
    }

    public List<FileExtension> FileAssociations { get; } = new List<FileExtension>();

    public List<Protocol> UrlAssociations { get; } = new List<Protocol>();
  }
}
