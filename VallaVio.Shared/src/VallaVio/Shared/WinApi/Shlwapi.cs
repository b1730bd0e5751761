using System.Runtime.InteropServices;
using System.Text;

namespace VallaVio.Shared.WinApi {
  /// <summary>
  /// shlwapi.dll calls.
  /// </summary>
  public static class Shlwapi {
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern System.IntPtr StrFormatByteSizeW(long qdw, StringBuilder pszBuf, uint cchBuf);

    /// <summary>
    /// Size in bytes as the shell shows it, e.g. "1.95 KB".
    /// </summary>
    public static string StrFormatByteSize(long size) {
      var buffer = new StringBuilder(32);
      StrFormatByteSizeW(size, buffer, (uint)buffer.Capacity);
      return buffer.ToString();
    }
  }
}
