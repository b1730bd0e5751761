/*
 * Records an application under Software\<Company>\<Name> of a given root key and removes it again;
 * Write hands the application key to Capabilities, and CapabilitiesPath gives the relative path of
 * its Capabilities subkey.
 */
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class DefaultAppInfo: ICapabilityWriter
  { 
    public ApplicationDescription Description { get; set; }
    public Capabilities Capabilities { get; set; }

    public void Write(RegistryKey root) 
    {
      using (RegistryKey software = root.OpenSubKey("Software", true))
      {
        using (RegistryKey keyCompany = software.CreateOrOpen(Description.Company, true))
        {
          using (RegistryKey keyApplication = keyCompany.CreateSubKey(Description.Name))
          {
            Capabilities.Write(keyApplication);
          }
        }
      }
    }

    public void Remove(RegistryKey root)
    {
      using (RegistryKey software = root.OpenSubKey("Software", true))
      {
        using (RegistryKey keyCompany = software.CreateOrOpen(Description.Company, true))
        {
          keyCompany.DeleteSubKeyTree(Description.Name, false);

          // The company key is deleted only once no other application is left beneath it, since
          // DeleteSubKey throws on a key that still has subkeys.
          if (keyCompany.SubKeyCount == 0)
            software.DeleteSubKey(Description.Company);
        }
      }
    }

    public string CapabilitiesPath { get { return @"Software\" + Description.Company + @"\" + Description.Name + @"\Capabilities"; } }
  }
}
