using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using VallaVio.Shared.Rest;
using VallaVio.Stubs;

namespace VallaVio.Tests.Rest
{
  /// <summary>
  /// The web service stand-in on a free 127.0.0.1 port with a data file of its own, VALLAVIO_SERVER_URL
  /// pointing at it and RestApi initialized with a fresh app id.
  /// </summary>
  public sealed class ServiceFixture : IDisposable
  {
    /// <summary>
    /// The tests rely on these values: five likes, 2.1.0 as the latest release on the default
    /// branch with installer and changelog, and 2.2.0 only on beta.
    /// </summary>
    public const string Releases = @"<releases>
  <app likes='5'>
    <release><number>2.0.0</number><date>2024-01-10 8:00:00</date></release>
    <release><number>2.1.0</number><date>2024-02-20 13:45:00</date><important>Reset settings</important>
      <desc url='http://127.0.0.1/changes/2.1.0'>Faster.</desc>
      <install_url ver='2.1.0' size='1000'>http://127.0.0.1/setup-2.1.0.exe</install_url></release>
    <release><number>2.2.0</number><date>2024-03-01 9:05:00</date><branch>beta</branch></release>
  </app>
</releases>";

    /// <summary>
    /// A fresh GUID in the name keeps each fixture's folder apart from any other.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "vallavio-rest-" + Guid.NewGuid().ToString("N"));
    public readonly TestIdentity Identity = new TestIdentity();
    public WebServiceStub Stub { get; private set; }
    public string Url { get; private set; }

    public ServiceFixture()
    {
      Directory.CreateDirectory(Dir);
      File.WriteAllText(Path.Combine(Dir, "releases.xml"), Releases);
      Url = "http://127.0.0.1:" + FreePort() + "/api/1.0/";
      Stub = WebServiceStub.Start(Url, Path.Combine(Dir, "releases.xml"), Path.Combine(Dir, "reports"));
      Environment.SetEnvironmentVariable("VALLAVIO_SERVER_URL", Url);
      // When Init hands back an instance that holds another identity, that instance is cleaned up
      // and Init runs again, so this fixture's identity is in use.
      if (RestApi.Init(Identity).Identity != Identity)
      {
        RestApi.Instance.Cleanup();
        RestApi.Init(Identity);
      }
    }

    public static int FreePort()
    {
      // Port 0 lets the system choose a free loopback port, which is read and released at once for
      // the caller to bind.
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    /// <summary>The folders of the reports the stand-in stored, oldest first.</summary>
    public string[] Reports()
    {
      string[] dirs = Directory.GetDirectories(Stub.ReportsDir);
      // Directory.GetDirectories promises no order, so the names are sorted.
      Array.Sort(dirs);
      return dirs;
    }

    public void Dispose()
    {
      Stub.Dispose();
      Environment.SetEnvironmentVariable("VALLAVIO_SERVER_URL", null);
      RestApi.Instance.Cleanup();
      Directory.Delete(Dir, true);
    }
  }

  /// <summary>
  /// Gives a fresh GUID AppId per instance; RestartApp only counts its calls in Restarts instead of
  /// restarting anything.
  /// </summary>
  public sealed class TestIdentity : IAppIdentity
  {
    public string AppId { get; } = Guid.NewGuid().ToString();
    public string AppName => "Rest Test App";
    public int Restarts;
    public void RestartApp() { Restarts++; }
    public bool CanRestart => true;
    public void Save() { }
    public Color AccentColor => Color.Navy;
    public Color AccentTextColor => Color.White;
    public IWin32Window MainWindow => null;
  }
}
