/*
 * Registers one application as a client of a given type under Software\Clients\<type>\<Name>,
 * writing its icon, display name, capabilities, shell verbs and protocols, and deletes that
 * subtree on removal. CapabilitiesPath names the same key that Write creates for Capabilities, and
 * that path is what the RegisteredApplications value points to.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using VallaVio.Registerer.Values;

namespace VallaVio.Registerer.Model
{
  public class Client : ICapabilityWriter
  {
    public ApplicationDescription Description { get; set; }
    public string ClientType { get; set; }
    public IResource DefaultIcon { get; set; }
    public Capabilities Capabilities { get; set; }

    public void Write(RegistryKey root)
    {
      // Software\Clients\<type> is created when missing; a fresh current-user hive lacks it.
      using (RegistryKey clients = root.CreateSubKey("Software\\Clients\\" + ClientType))
        using (RegistryKey client = clients.CreateSubKey(Description.Name))
        {
          // A client-specific icon wins; otherwise the executable's default icon is used, and with
          // neither, no DefaultIcon key is made.
          IResource icon = DefaultIcon;
          if (icon == null)
            icon = Description.Executable.DefaultIcon;

          if (icon != null)
            using (RegistryKey defaultIconKey = client.CreateSubKey("DefaultIcon"))
              icon.Write(defaultIconKey, "");

          client.SetValue("", Description.Name);

          if (Capabilities != null)
            Capabilities.Write(client);

          if (Verbs.Count > 0)
            using (RegistryKey shellKey = client.CreateSubKey("shell"))
              foreach (VerbCommand verb in Verbs)
                verb.Write(shellKey);

          if (Protocols.Count > 0)
            using (RegistryKey protocols = client.CreateSubKey("Protocols"))
              foreach (Protocol protocol in Protocols)
                protocol.Write(protocols);
        }
    }

    public void Remove(RegistryKey root)
    {
      // Nothing happens when the type key is absent, and deleting an absent Name subtree does not
      // throw.
      using (RegistryKey keys = root.OpenSubKey("Software\\Clients\\" + ClientType, true))
        keys?.DeleteSubKeyTree(Description.Name, false);
    }

    /// <summary>
    /// Must stay in step with Write, where Capabilities.Write adds the Capabilities subkey under
    /// Software\Clients\&lt;type&gt;\&lt;Name&gt;.
    /// </summary>
    public string CapabilitiesPath => "Software\\Clients\\" + ClientType + "\\" + Description.Name + "\\Capabilities";

    /// <summary>
    /// Custom additional verb commands.
    /// Mostly, Open verb is used if capability selected, and there is little sense to add "open" verb here.
    /// </summary>
    public List<VerbCommand> Verbs { get; } = new List<VerbCommand>();

    public List<Protocol> Protocols { get; } = new List<Protocol>();
  }
}
