/*
 * Registers file extensions and URL protocols for the running program by handing the work to a
 * separate helper executable. Callers set the names and command, add ExtensionRegistererItem
 * entries to Extensions and Protcols, and then call Do. Do writes the XML description from
 * CreateDescription to a temp file and starts VallaVio.Registerer.exe from the program's own
 * folder, passing that file path as its argument under the runas verb. It then waits for the
 * helper to finish. The result is true only when the helper exits with code 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using VallaVio.NanoXml;

namespace VallaVio.Shared
{
  public class ExtensionRegisterer
  {
    private String companyLong;
    private String companyShort;
    private String appLong;
    private String appShort;
    /// <summary>
    /// Verb name written as the cmd element; defaults to open.
    /// </summary>
    private String command = "open";

    private readonly List<ExtensionRegistererItem> extensions = new List<ExtensionRegistererItem>();
    private readonly List<ExtensionRegistererItem> protocols = new List<ExtensionRegistererItem>();

    public ExtensionRegisterer(String companyLong, String companyShort, String appLong, String appShort)
    {
      this.companyLong = companyLong;
      this.companyShort = companyShort;
      this.appLong = appLong;
      this.appShort = appShort;
    }

    public String Command
    {
      get { return command; }
      set { command = value; }
    }

    public String CompanyLong
    {
      get { return companyLong; }
      set { companyLong = value; }
    }

    public String CompanyShort
    {
      get { return companyShort; }
      set { companyShort = value; }
    }
    
    public String AppLong
    {
      get { return appLong; }
      set { appLong = value; }
    }

    public String AppShort
    {
      get { return appShort; }
      set { appShort = value; }
    }

    public IList<ExtensionRegistererItem> Extensions
    {
      get { return extensions; }
    }

    public IList<ExtensionRegistererItem> Protcols
    {
      get { return protocols; }
    }

    public bool Do()
    {
      String tempFile = Path.GetTempFileName();
      File.WriteAllText(tempFile, CreateDescription());

      var si = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "VallaVio.Registerer.exe"));
      si.Arguments = tempFile;
      si.UseShellExecute = true;
      // With UseShellExecute set, the runas verb asks Windows for elevation, so a UAC prompt may
      // appear.
      si.Verb = "runas";

      Process process = new Process();
      process.StartInfo = si;
      try
      {
        process.Start();
        process.WaitForExit();
        return process.ExitCode == 0;
      }
      catch (Exception)
      {
        // Any exception while starting or waiting, such as a declined elevation prompt, gives
        // false instead of propagating.
        return false;
      }
      finally
      {
        process.Dispose();
        // The temp file is removed in every outcome once the helper has finished; errors from
        // creating or writing it earlier are not caught.
        File.Delete(tempFile);
      }
    }

    private string CreateDescription()
    {
      NanoXmlElement root = new NanoXmlElement("params");
      NanoXmlDocument doc = new NanoXmlDocument(root);

      root.AddAttribute("version", "1");
      root.AppendChild<string>("app", appShort);
      root.AppendChild<string>("appLong", appLong);
      root.AppendChild<string>("company", companyShort);
      root.AppendChild<string>("companyLong", companyLong);
      root.AppendChild<string>("cmd", command);
      root.AppendChild<string>("path", System.Windows.Forms.Application.ExecutablePath);

      foreach (var item in extensions)
      {
        var element = root.AppendChild(new NanoXmlElement("ext"));
        element.AddAttribute("value", item.Ext);
        element.AddAttribute("tag", item.Tag);
        element.AddAttribute("desc", item.Description);
      }

      foreach (var item in protocols)
      {
        var element = root.AppendChild(new NanoXmlElement("proto"));
        // Protocol items reuse Ext for the scheme name, so it is lowercased like an extension.
        element.AddAttribute("value", item.Ext);
        element.AddAttribute("tag", item.Tag);
        element.AddAttribute("desc", item.Description);
      }

      return doc.ToString(false);
    }
  }
}
