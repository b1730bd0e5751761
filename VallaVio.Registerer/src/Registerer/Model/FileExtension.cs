/*
 * Writes one file extension key under a root key: its default value names the ProgId, optional
 * OpenWithProgids entries list further ProgId names, and an optional Content Type value is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class FileExtension
  {
    public bool UpdateDefault { get; set; }
    public string Extension { get; set; }
    public ProgId ProgId { get; set; }
    public List<string> OpenWithList { get; } = new List<string>();
    public string ContentType { get; set; }

    public void Write(RegistryKey rootKey)
    {
      bool created;
      using (RegistryKey extension = rootKey.CreateOrOpen(Extension, out created, true))
      {
        // An existing extension keeps its current default handler unless UpdateDefault is set,
        // while a newly created key always gets ProgId.Name.
        if (created || UpdateDefault)
          extension.SetValue("", ProgId.Name, RegistryValueKind.String);

        if (OpenWithList.Count > 0)
        {
          using (RegistryKey openWith = extension.CreateSubKey("OpenWithProgids"))
          {
            foreach (var owp in OpenWithList)
              openWith.SetValue(owp, "", RegistryValueKind.String);
          }
        }

        if (ContentType != null)
          extension.SetValue("Content Type", ContentType, RegistryValueKind.String);
      }
    }
  }
}
