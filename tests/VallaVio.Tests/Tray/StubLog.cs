using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VallaVio.Tests.Tray
{
  /// <summary>
  /// Catches what the win32 stand-in records on stderr (file descriptor 2) while an action runs.
  /// </summary>
  static class StubLog
  {
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int open(string path, int flags);
    [DllImport("libc")] static extern int close(int fd);

    public static string Capture(Action action)
    {
      string path = Path.GetTempFileName();
      int file = open(path, 1), saved = dup(2);
      dup2(file, 2);
      close(file);
      try { action(); }
      finally { dup2(saved, 2); close(saved); }
      return File.ReadAllText(path);
    }
  }
}
