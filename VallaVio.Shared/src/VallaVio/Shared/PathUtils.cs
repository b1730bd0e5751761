using System.IO;

namespace VallaVio.Shared
{
  public static class PathUtils
  {
    /// <summary>
    /// The name and extension of the file, without its folder.
    /// </summary>
    public static string GetFilename(string path)
    {
      return Path.GetFileName(path);
    }
  }
}
