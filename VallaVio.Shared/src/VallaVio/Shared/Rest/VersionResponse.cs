/*
 * Reads release data from an XML element and writes it back in the same shape through SaveXml. The
 * data is a version number, optional install and update URLs with their own versions, an optional
 * description and a release date. It also ranks how urgently the running program should update.
 * Parsing and writing use one invariant-culture date format, so the date round-trips.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Rest
{
  public class VersionResponse
  {
    public enum VersionState
    {
      NotRequired,
      Optional,
      Recommended,
      Required
    }

    private const string DATE_FORMAT = "yyyy-MM-dd H:mm:ss";

    private Version version;
    private Uri updateUrl;
    private Uri installUrl;

    private Version updaterVersion;
    private Version installerVersion;

    private string description;

    private DateTime releaseDate;

    /// <summary>
    /// Unlike install_url and update_url, the number and date elements get no null check, and
    /// malformed version or date text makes the constructor throw.
    /// </summary>
    public VersionResponse(NanoXmlElement root)
    {
      // general stuff
      version = new Version(root.GetElement("number").Value);

      // update and install URLs
      NanoXmlElement el = root.GetElement("install_url");
      if (el != null)
      {
        installUrl = new Uri(el.Value);
        // Each URL element needs a ver attribute in parseable version form, or construction fails.
        installerVersion = new Version(el.GetAttribute("ver"));
      }

      el = root.GetElement("update_url");
      if (el != null)
      {
        updateUrl = new Uri(el.Value);
        updaterVersion = Version.Parse(el.GetAttribute("ver"));
      }

      root.GetValueIfExists("desc", ref description);

      // load date
      releaseDate = DateTime.ParseExact(root.GetElement("date").Value, DATE_FORMAT, CultureInfo.InvariantCulture);
    }

    public Version Version => version;

    public Uri UpdateUrl => updateUrl;

    public Uri InstallUrl => installUrl;

    public Version UpdaterVersion => updaterVersion;

    public Version InstallerVersion => installerVersion;

    public string Description => description;

    public DateTime ReleaseDate => releaseDate;

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append("Version: ").Append(version);
      // A null URL or version appends nothing, so a response without an updater prints "Update
      // URL:  ()".
      sb.Append("; Update URL: ").Append(updateUrl).Append(" (").Append(updaterVersion).Append(")");
      sb.Append("; Install URL: ").Append(installUrl).Append(" (").Append(installerVersion).Append(")");
      if (!string.IsNullOrEmpty(description))
        sb.Append("; Desc: ").Append(description);
      sb.Append("; Date: ").Append(releaseDate);

      return sb.ToString();
    }

    public void SaveXml(NanoXmlElement el)
    {
      el.AppendChild("number", version);

      if (installUrl != null)
      {
        NanoXmlElement inst = el.AppendChild(new NanoXmlElement("install_url"));
        inst.Value = installUrl.ToString();
        inst.AddAttribute("ver", installerVersion);
      }

      if (updateUrl != null)
      {
        NanoXmlElement su = el.AppendChild(new NanoXmlElement("update_url"));
        su.Value = updateUrl.ToString();
        su.AddAttribute("ver", updaterVersion);
      }

      if (!string.IsNullOrEmpty(description))
        el.AppendChild("desc", description);

      // Written in DATE_FORMAT so the constructor's ParseExact reads it back; fractions of a
      // second are lost.
      el.AppendChild("date", releaseDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Only an increase in Major, Minor or Build counts, and Revision is ignored. For current
    /// 2.3.1: latest 3.0.0 gives Required, 2.4.0 gives Recommended, 2.3.5 gives Optional, and 2.2.9
    /// gives NotRequired. A two-part current such as 2.3 has Build -1, so latest 2.3.0 is Optional.
    /// </summary>
    public static VersionState CompareVersions(Version current, Version latest)
    {
      if (latest.Major > current.Major)
        return VersionState.Required;

      if (latest.Major == current.Major && latest.Minor > current.Minor)
        return VersionState.Recommended;

      if (latest.Major == current.Major && latest.Minor == current.Minor && latest.Build > current.Build)
        return VersionState.Optional;

      return VersionState.NotRequired;
    }

    public VersionState GetUpdateState()
    {
      // Uses the launched executable's version, not this library's.
      return CompareVersions(Assembly.GetEntryAssembly().GetName().Version, version);
    }
  }
}
