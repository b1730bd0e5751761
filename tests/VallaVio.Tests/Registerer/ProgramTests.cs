/*
 * Runs the registration command-line program in process on XML descriptions written to temporary
 * files, then reads the current user's registry to check what was written or removed. The
 * description's __flags attribute carries the registration flags, and Main's return value is the
 * exit code. That code is 0 for success, 1 to 3 for the argument, file and parse errors, and
 * 0xDEAD when the UI is requested.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace VallaVio.Tests.Registerer
{
  public class ProgramTests
  {
    /// <summary>
    /// All is 1 + 4 + 8 + 16 + 32 + 64 = 125; the other flags are single bits above it and are
    /// combined with it by OR.
    /// </summary>
    const int All = 1 | 4 | 8 | 16 | 32 | 64, RemoveRegistration = 0x80, CurrentUserOnly = 0x100, RunUI = 0x200;

    /// <summary>
    /// Writes a new temporary file on each call and returns its path; only __flags varies between
    /// calls.
    /// </summary>
    static string Description(int flags)
    {
      string path = Path.GetTempFileName();
      File.WriteAllText(path,
        $@"<app name='TestViewer' desc='Views test files' company='VallaVio' path='/opt/test/TestViewer.exe' flags='0' pathExt='/opt/test/bin' __flags='{flags}'>
  <defaultIcon index='0'>/opt/test/TestViewer.exe</defaultIcon>
  <progId name='TestViewer.Doc' desc='Test document' flags='0' editFlags='0'>
    <ext name='.tvd' mime-type='application/x-tvd' openWith='TestViewer.exe' />
    <ext name='.tvx' />
    <proto name='tvproto' desc='Test link' />
    <verb verb='open' desc='Open'>TestViewer.exe %1</verb>
  </progId>
  <client type='Media'>
    <capabilities exts='.tvd;.tvx' protos='tvproto' />
  </client>
</app>");
      return path;
    }

    static int Run(params string[] args) => VallaVio.Registerer.Program.Main(args);

    /// <summary>
    /// Returns null when the key is missing as well as when the value is.
    /// </summary>
    static object Value(string key, string name)
    {
      using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
        return k?.GetValue(name);
    }

    [Fact]
    public void WritesTheRegistrationUnderCurrentUser()
    {
      RegistrySeed.Seed();
      // A fresh current-user hive has no Software\Clients\<type> key.
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\Clients\Media", false);

      // Registration must create the missing Software\Clients\Media key itself.
      Assert.Equal(0, Run(Description(All | CurrentUserOnly)));

      // Both extensions map to the one ProgId, but only .tvd has a mime-type, so only it gets a
      // Content Type.
      Assert.Equal("TestViewer.Doc", Value(@"Software\Classes\.tvd", ""));
      Assert.Equal("TestViewer.Doc", Value(@"Software\Classes\.tvx", ""));
      Assert.Equal("application/x-tvd", Value(@"Software\Classes\.tvd", "Content Type"));
      Assert.Equal("TestViewer.exe %1", Value(@"Software\Classes\TestViewer.Doc\shell\open\command", ""));
      Assert.Equal("", Value(@"Software\Classes\tvproto", "URL Protocol"));
      Assert.Equal("/opt/test/bin", Value(@"Software\Microsoft\Windows\CurrentVersion\App Paths\TestViewer.exe", "Path"));
      Assert.Equal("TestViewer.Doc", Value(@"Software\Clients\Media\TestViewer\Capabilities\FileAssociations", ".tvd"));
      Assert.Equal(@"Software\Clients\Media\TestViewer\Capabilities", Value(@"Software\RegisteredApplications", "TestViewer"));
    }

    [Fact]
    public void RemovesTheRegistration()
    {
      RegistrySeed.Seed();
      Assert.Equal(0, Run(Description(All | CurrentUserOnly)));

      Assert.Equal(0, Run(Description(All | CurrentUserOnly | RemoveRegistration)));

      Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\TestViewer.Doc"));
      Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\Applications\TestViewer.exe"));
      Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\TestViewer.exe"));
      Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Clients\Media\TestViewer"));
      Assert.Null(Value(@"Software\RegisteredApplications", "TestViewer"));

      // Removing again with the Clients\Media key gone must still end with exit code 0.
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\Clients\Media", false);
      Assert.Equal(0, Run(Description(All | CurrentUserOnly | RemoveRegistration)));
    }

    [Fact]
    public void ReportsMissingArgumentsFileAndParseErrors()
    {
      Assert.Equal(1, Run());
      Assert.Equal(2, Run("/nonexistent/description.xml"));

      string broken = Path.GetTempFileName();
      File.WriteAllText(broken, "<app name='x'");
      Assert.Equal(3, Run(broken));

      // A well-formed description without the required "flags" attribute is a parsing error too.
      File.WriteAllText(broken, "<app name='x' __flags='381' />");
      // __flags 381 is All | CurrentUserOnly (125 + 256), so the missing flags attribute alone
      // causes the error.
      Assert.Equal(3, Run(broken));
    }

    [Fact]
    public void RunUIIsRefusedOffWindowsAndTheParentWindowIsTold()
    {
      RegistrySeed.Seed();
      int exitCode = 0;

      // The second argument, 4242, is the parent window handle; the log shows it in hex as 0x1092.
      string log = Tray.StubLog.Capture(() => exitCode = Run(Description(All | CurrentUserOnly | RunUI), "4242"));

      Assert.Equal(0xDEAD, exitCode);
      Assert.Contains("SendMessage 0x1092 message=0x004A data=0x175 text=\"WTF? Is this WinXP or ealier?\"", log);
    }
  }
}
