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

  /// <summary>
  /// A text value: written as is, or as an indirect @path,index reference.
  /// </summary>
  public interface IString : IRegistryWriter
  {
  }

  /// <summary>
  /// A resource value such as an icon: written as is, or as a path,index reference.
  /// </summary>
  public interface IResource : IRegistryWriter
  {
  }
}
