/*
 * Writes a module path and index as "path,index", e.g. C:\Apps\viewer.exe and 1 give
 * "C:\Apps\viewer.exe,1".
 */
using Microsoft.Win32;

namespace VallaVio.Registerer.Values
{
  public class ResourceReference : IResource
  {
    public ResourceReference(string path, int index)
    {
      Path = path;
      Index = index;
    }

    public virtual void Write(RegistryKey key, string name) => key.SetValue(name, string.Format("{0},{1}", Path, Index));

    public string Path { get; private set; }
    public int Index { get; private set; }
  }
}
