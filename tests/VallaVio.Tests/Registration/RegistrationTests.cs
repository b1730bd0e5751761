/*
 * Exercises the registration model in two ways. An App description is built, saved and read back.
 * The registerers are also run in a separate mono process, so their registry writes can be
 * checked. The public static int methods are the entry points that RegistrationHost.exe invokes by
 * name; each returns 0 on success, and its standard error is handed back to the test. The writes
 * are then read from the emulated registry's files under the home folder or MONO_REGISTRY_PATH,
 * not through Microsoft.Win32.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VallaVio.NanoXml;
using VallaVio.Shared;
using VallaVio.Shared.Registration;
using Xunit;
using Flags = VallaVio.Shared.Registration.ApplicationRegisterer.RegistrationFlags;

namespace VallaVio.Tests.Registration
{
  public class RegistrationTests
  {
    /// <summary>
    /// Builds one application with two ProgIds and a Media client that names both. One ProgId is a
    /// document type owning the .rtd extension with an explicit open command. The other is a link
    /// type owning the regtest protocol, whose open verb has no command line. The save test breaks
    /// this model in two ways.
    /// </summary>
    static App Describe()
    {
      App app = new App("VallaVio", "RegTest", "Registration test", "/opt/regtest/RegTest.exe") { PathExtensions = "/opt/regtest/bin" };
      ProgId doc = new ProgId("RegTest.Doc") { Description = "Test document", DefaultIcon = new Reference("/opt/regtest/RegTest.exe", 1) };
      FileExtension ext = new FileExtension(".rtd") { ContentType = "application/x-rtd" };
      ext.OpenWithList.Add("RegTest.exe");
      doc.Extensions.Add(ext);
      doc.Verbs.Add(new VerbCommand("open") { CommandLine = "RegTest.exe \"%1\"" });
      ProgId link = new ProgId("RegTest.Link") { Description = "Test link" };
      link.Protocols.Add(new Protocol("regtest") { Description = "RegTest link" });
      link.Verbs.Add(new VerbCommand("open"));
      app.ProgIds.Add(doc);
      app.ProgIds.Add(link);
      Client client = new Client("Media");
      client.Verbs.Add(new VerbCommand("open"));
      client.FileAssociations.Add(".rtd");
      client.UrlAssociations.Add("regtest");
      app.Clients.Add(client);
      return app;
    }

    // The front ends run in RegistrationHost.exe, a program beside the helper (see its project).
    static int Report(string error)
    {
      // The message goes to standard error, so RunInHost can return it and show it when the exit
      // code is not 0.
      Console.Error.WriteLine(error ?? "no error");
      return error == null ? 0 : 1;
    }

    /// <summary>
    /// ShellNotification is included because the test expects an SHChangeNotify line in the host's
    /// standard error.
    /// </summary>
    public static int Register() => Report(new ApplicationRegisterer(Describe()).Run(Flags.All | Flags.CurrentUserOnly | Flags.ShellNotification));

    public static int Unregister() => Report(new ApplicationRegisterer(Describe()).Run(Flags.All | Flags.CurrentUserOnly | Flags.RemoveRegistration));

    public static int RegisterOldFormat()
    {
      ExtensionRegisterer registerer = new ExtensionRegisterer("VallaVio Test Company", "VallaVioTest", "Old Format Test", "OldTest");
      // The extension is given as .OTD, and the test expects its value under the name .otd.
      registerer.Extensions.Add(new ExtensionRegistererItem(".OTD", "Old test document", "OldTest.Doc"));
      registerer.Protcols.Add(new ExtensionRegistererItem("oldtest", "Old test link", "OldTest.Link"));
      return registerer.Do() ? 0 : 1;
    }

    static string RunInHost(string method)
    {
      string dir = Path.GetDirectoryName(typeof(RegistrationTests).Assembly.Location);
      // The host receives the test assembly, this class's full name and the method name, and exits
      // with the method's return value.
      ProcessStartInfo si = new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "RegistrationHost.exe")}\" \"{Path.Combine(dir, "VallaVio.Tests.dll")}\" {typeof(RegistrationTests).FullName} {method}")
      {
        UseShellExecute = false,
        RedirectStandardError = true
      };
      using (Process p = Process.Start(si))
      {
        // Standard error is read to the end before waiting, so a child that fills the pipe cannot
        // block while the parent waits for it to exit.
        string stderr = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, stderr);
        return stderr;
      }
    }

    // Mono keeps the keys this process has open in memory (ProgramTests leaves some open), so what
    // the helper wrote is read from the emulated registry's files: a folder a key, names in lower
    // case, values in values.xml.
    static readonly string Hkcu = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser");
    /// <summary>
    /// ExtensionRegisterer's writes are read from here, under LocalMachine and ClassesRoot.
    /// </summary>
    static readonly string Machine = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");

    /// <summary>
    /// For example, @"Software\Classes\.rtd" becomes &lt;root&gt;/software/classes/.rtd.
    /// </summary>
    static string KeyPath(string root, string key) => Path.Combine(root, key.ToLowerInvariant().Replace('\\', '/'));

    static string Value(string root, string key, string name)
    {
      string file = Path.Combine(KeyPath(root, key), "values.xml");
      // Returns null when the key's folder has no values.xml or no value element carries the name;
      // the default value has the name "".
      return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Value : null;
    }

    [Fact]
    public void ApplicationRegistererWritesAndRemovesThroughTheHelper()
    {
      RegistrySeed.Seed();

      Assert.Contains("[win32-stub] SHChangeNotify event=0x08000000", RunInHost(nameof(Register)));

      Assert.Equal("RegTest.Doc", Value(Hkcu, @"Software\Classes\.rtd", ""));
      Assert.Equal("application/x-rtd", Value(Hkcu, @"Software\Classes\.rtd", "Content Type"));
      // A Reference with index 1 is written as the path, a comma and the index.
      Assert.Equal("/opt/regtest/RegTest.exe,1", Value(Hkcu, @"Software\Classes\RegTest.Doc\DefaultIcon", ""));
      // The link's open verb sets no command line, so the written command is the executable's
      // quoted path followed by "%1" in quotes.
      Assert.Equal("\"/opt/regtest/RegTest.exe\" \"%1\"", Value(Hkcu, @"Software\Classes\RegTest.Link\shell\open\command", ""));
      Assert.Equal("", Value(Hkcu, @"Software\Classes\regtest", "URL Protocol"));
      Assert.Equal("/opt/regtest/bin", Value(Hkcu, @"Software\Microsoft\Windows\CurrentVersion\App Paths\RegTest.exe", "Path"));
      Assert.Equal("RegTest.Doc", Value(Hkcu, @"Software\Clients\Media\RegTest\Capabilities\FileAssociations", ".rtd"));
      Assert.Equal(@"Software\Clients\Media\RegTest\Capabilities", Value(Hkcu, @"Software\RegisteredApplications", "RegTest"));

      RunInHost(nameof(Unregister));

      // A removed key shows up as its folder being gone.
      Assert.False(Directory.Exists(KeyPath(Hkcu, @"Software\Classes\RegTest.Doc")));
      Assert.False(Directory.Exists(KeyPath(Hkcu, @"Software\Microsoft\Windows\CurrentVersion\App Paths\RegTest.exe")));
      Assert.Null(Value(Hkcu, @"Software\RegisteredApplications", "RegTest"));
    }

    [Fact]
    public void ExtensionRegistererRegistersThroughTheHelper()
    {
      RegistrySeed.Seed();

      RunInHost(nameof(RegisterOldFormat));

      string hklm = Path.Combine(Machine, "LocalMachine");
      Assert.Equal("Old Format Test", Value(hklm, @"Software\VallaVioTest\OldTest\Capabilities", "ApplicationDescription"));
      Assert.Equal("OldTest.Doc", Value(hklm, @"Software\VallaVioTest\OldTest\Capabilities\FileAssociations", ".otd"));
      Assert.Equal("OldTest.Link", Value(hklm, @"Software\VallaVioTest\OldTest\Capabilities\UrlAssociations", "oldtest"));
      Assert.Equal(@"Software\VallaVioTest\OldTest\Capabilities", Value(hklm, @"Software\RegisteredApplications", "OldTest"));
      Assert.Equal("VallaVio Test Company", Value(Path.Combine(Machine, "ClassesRoot"), @"OldTest.Link\Application", "ApplicationCompany"));
    }

    [Fact]
    public void PathExtensionsReachTheHelpersModel()
    {
      System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
      // Round trip: the model is saved to NanoXml, printed to text, parsed by System.Xml and
      // loaded by the helper's ModelLoader, so PathExtensions must survive each step.
      xml.LoadXml(new NanoXmlDocument(Describe().Save("app")).ToString());
      VallaVio.Registerer.ModelLoader loader = new VallaVio.Registerer.ModelLoader();
      loader.Load(xml.DocumentElement);

      Assert.Equal("/opt/regtest/bin", loader.Result.Executable.PathExtensions);
    }

    [Fact]
    public void SaveRefusesAProgIdWithoutVerbsAndAClientNamingAnUnregisteredExtension()
    {
      App app = Describe();
      // ProgIds[1] is the link type; with no verbs left, Save must refuse it.
      app.ProgIds[1].Verbs.Clear();
      Assert.Throws<InvalidOperationException>(() => app.Save("app"));

      app = Describe();
      // .unknown belongs to no ProgId, and Save's error message must name it.
      app.Clients[0].FileAssociations.Add(".unknown");
      Assert.Contains(".unknown", Assert.Throws<InvalidOperationException>(() => app.Save("app")).Message);
    }

    [Fact]
    public void NanoXmlRejectsMalformedText()
    {
      // Empty text, an unclosed element, mismatched tags, an unquoted attribute value, an unknown
      // entity and two root elements must each throw.
      foreach (string text in new[] { "", "<a>", "<a></b>", "<a x=1 />", "<a>&bogus;</a>", "<a /><b />" })
        Assert.Throws<NanoXmlParsingException>(() => new NanoXmlDocument(text));
    }
  }
}
