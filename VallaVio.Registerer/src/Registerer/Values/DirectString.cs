/*
 * Writes its string unchanged as a registry value; it serves both as a display string and as a
 * resource.
 */
using Microsoft.Win32;

namespace VallaVio.Registerer.Values
{
  public class DirectString : IString, IResource
  {
    public DirectString(string value)
    {
      Value = value;
    }

    public void Write(RegistryKey key, string name)
    {
      key.SetValue(name, Value);
    }

    public string Value { get; set; }
  }
}
