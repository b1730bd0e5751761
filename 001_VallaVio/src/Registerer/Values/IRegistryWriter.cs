using Microsoft.Win32;

namespace VallaVio.Registerer.Values
{
  /// <summary>
  /// Writes a single named value into the given key.
  /// </summary>
  public interface IRegistryWriter
  {
    void Write(RegistryKey key, string name);
  }
}
