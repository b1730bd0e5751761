using System.Drawing;
using System.Reflection;

namespace VallaVio.Shared.WinApi
{
  public static class IconLoader
  {
    /// <summary>
    /// The icon of the running program's executable.
    /// </summary>
    public static Icon GetApplicationIcon()
    {
      return Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
    }
  }
}
