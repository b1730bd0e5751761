/*
 * Writes an indirect string as "@path,index", e.g. C:\Apps\res.dll and 5 give
 * "@C:\Apps\res.dll,5".
 */
using Microsoft.Win32;

namespace VallaVio.Registerer.Values
{
  public class StringReference : IString
  {
    public StringReference(string path, int index)
    {
      Path = path;
      Index = index;
    }

    public void Write(RegistryKey key, string name) => key.SetValue(name, string.Format("@{0},{1}", Path, Index));

    public string Path { get; private set; }
    public int Index { get; private set; }
  }
}
