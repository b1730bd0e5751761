/*
 * Writes a URL protocol key under a root key, copying the friendly name, icon, EditFlags and shell
 * verbs from its ProgId rather than linking to it, so ProgId must be set before Write.
 */
using System;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class Protocol
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public ProgId ProgId { get; set; }

    public void Write(RegistryKey rootKey)
    {
      using (RegistryKey protocol = rootKey.CreateOrOpen(Name, true))
      {
        // The default value gets a URL: prefix, so Description "Example" is stored as
        // "URL:Example".
        if (!String.IsNullOrWhiteSpace(Description))
          protocol.SetValue("", "URL:" + Description, RegistryValueKind.String);

        if (ProgId.FriendlyTypeName != null)
          ProgId.FriendlyTypeName.Write(protocol, "FriendlyTypeName");

        // The empty URL Protocol value is written on every call, whatever else is set.
        protocol.SetValue("URL Protocol", "", RegistryValueKind.String);

        if (ProgId.DefaultIcon != null)
        {
          using (RegistryKey icon = protocol.CreateSubKey("DefaultIcon"))
            ProgId.DefaultIcon.Write(icon, "");
        }

        if (ProgId.EditFlags != 0)
          protocol.SetValue("EditFlags", (int)ProgId.EditFlags, RegistryValueKind.DWord);

        using (RegistryKey shell = protocol.CreateOrOpen("shell", true))
        {
          foreach (var verb in ProgId.Verbs)
            verb.Write(shell);
        }
      }
    }
  }
}
