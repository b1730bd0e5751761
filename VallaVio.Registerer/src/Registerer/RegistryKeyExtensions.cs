using Microsoft.Win32;

namespace VallaVio.Registerer
{
  static class RegistryKeyExtensions
  {
    /// <summary>
    /// Opens key if it exists or creates key if not
    /// </summary>
    /// <param name="key">Parent key.</param>
    /// <param name="name">Subkey name.</param>
    /// <param name="isNew">Returns true if subkey is new, false if existing.</param>
    /// <param name="writable">Writable subkey or not.</param>
    /// <returns>Subkey.</returns>
    public static RegistryKey CreateOrOpen(this RegistryKey key, string name, out bool isNew, bool writable = true)
    {
      // Opening first keeps the requested writability for an existing key; CreateSubKey always
      // returns a writable key.
      RegistryKey sub = key.OpenSubKey(name, writable);
      if (sub != null)
      {
        isNew = false;
        return sub;
      }

      isNew = true;
      return key.CreateSubKey(name);
    }

    /// <summary>
    /// Same as the overload above, without reporting whether the key was created.
    /// </summary>
    public static RegistryKey CreateOrOpen(this RegistryKey key, string name, bool writable = true)
    {
      RegistryKey sub = key.OpenSubKey(name, writable);
      if (sub != null)
        return sub;

      return key.CreateSubKey(name);
    }
  }
}
