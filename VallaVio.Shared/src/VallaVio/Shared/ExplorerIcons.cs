using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  /// <summary>
  /// The shell's icons for file types, added once each to an image list.
  /// </summary>
  public class ExplorerIcons
  {
    public enum IconSize
    {
      Large = 0x0, // SHGFI_LARGEICON
      Small = 0x1  // SHGFI_SMALLICON
    }

    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEINFO
    {
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }

    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO info, uint cbFileInfo, uint flags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    private readonly ImageList imageList;
    private readonly IconSize size;
    private readonly Dictionary<string, int> indices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public ExplorerIcons(ImageList imageList, IconSize size)
    {
      this.imageList = imageList;
      this.size = size;
    }

    /// <summary>
    /// The image list index of the icon for files with this extension (".txt"), or -1 when the
    /// shell gives none.
    /// </summary>
    public int GetIconIndex(string extension)
    {
      int index;
      if (indices.TryGetValue(extension, out index))
        return index;

      index = -1;
      SHFILEINFO info = new SHFILEINFO();
      // With SHGFI_USEFILEATTRIBUTES the file need not exist: the name only gives the type.
      if (SHGetFileInfo("file" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
          SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (uint)size) != IntPtr.Zero && info.hIcon != IntPtr.Zero)
      {
        using (Icon icon = Icon.FromHandle(info.hIcon))
          imageList.Images.Add((Icon)icon.Clone());
        DestroyIcon(info.hIcon);
        index = imageList.Images.Count - 1;
      }

      indices[extension] = index;
      return index;
    }
  }
}
