/*
 * Reads the newest published version from the authenticated "latest" method and parses its XML
 * into fields. These cover the version number, optional installer, updater and update-pack
 * downloads with their versions and sizes, a description with an optional changelog link, a
 * release date, and an optional installation size. SaveXml writes the same element and attribute
 * names back, so its output can be parsed again by the constructor. ToString gives a multi-line
 * readable summary of the same data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Rest.Responses
{
  public class VersionResponse
  {
    private const string METHOD_VERSION = "latest";
    private const string DATE_FORMAT = "yyyy-MM-dd H:mm:ss";

    // parameters
    // version
    private Version version;

    // install_url
    private Uri installerUrl;
    private Version installerVersion;
    private int? installerSize;

    // update_url
    private Uri updaterUrl;
    private Version updaterVersion;
    private int? updaterSize;

    // pack_url
    private Uri updatePackUrl;
    private int? updatePackSize;

    // size (installation_size)
    private int? installationSize;

    // description
    private string description;
    private Uri changelogUrl;

    // releaseDate
    private DateTime releaseDate;

    /// <summary>
    /// Parameters are only built when a branch is given, and interval is only sent alongside a
    /// branch and only when positive. Get(60) sends no parameters at all, while Get(60, "beta")
    /// sends branch=beta and interval=60.
    /// </summary>
    public static RestResponse<VersionResponse> Get(int updateInterval = 0, string branch = null)
    {
      Dictionary<string, string> parameters = null;
      if (branch != null)
      {
        parameters = new Dictionary<string, string>();
        parameters.Add("branch", branch);
        if (updateInterval > 0)
          parameters.Add("interval", updateInterval.ToString());
      }

      var lastVersionRes = RestApi.Instance.CallMethodGet(METHOD_VERSION, parameters);
      // The same two stages as the history call: a transport failure is cloned, and a non-200
      // reply is failed with its "msg".
      if (lastVersionRes.Status != RestResponseStatus.Ok)
        return lastVersionRes.CloneErrorResponse<VersionResponse>();
      // Another HTTP status with a parsed reply fails with the reply's "msg".
      if (lastVersionRes.StatusCode != HttpStatusCode.OK)
        return new RestResponse<VersionResponse>(RestResponseStatus.Failed, lastVersionRes.Result.GetAttribute("msg"), lastVersionRes.StatusCode);

      return new RestResponse<VersionResponse>(lastVersionRes.StatusCode, new VersionResponse(lastVersionRes.Result)); 
    }

    /// <summary>
    /// "number" and "date" are required. Each optional section is read only when its element
    /// exists, and its URL must be absolute or the Uri constructor throws.
    /// </summary>
    public VersionResponse(NanoXmlElement root)
    {
      version = new Version(root.GetElement("number").Value);
      var el = root.GetElement("install_url");
      if (el != null)
      {
        installerUrl = new Uri(el.Value, UriKind.Absolute);
        // Once install_url exists, its "ver" attribute is required; a missing value makes the
        // Version constructor throw.
        installerVersion = new Version(el.GetAttribute("ver"));
        // A missing "size" attribute leaves the size null, so callers can tell "unknown" from 0.
        installerSize = el.GetAttributeSafe<int?>("size", s => int.Parse(s), null);
      }

      el = root.GetElement("update_url");
      if (el != null)
      {
        updaterUrl = new Uri(el.Value, UriKind.Absolute);
        updaterVersion = Version.Parse(el.GetAttribute("ver"));
        updaterSize = el.GetAttributeSafe<int?>("size", s => int.Parse(s), null);
      }

      el = root.GetElement("pack_url");
      if (el != null)
      {
        updatePackUrl = new Uri(el.Value, UriKind.Absolute);
        updatePackSize = el.GetAttributeSafe<int?>("size", s => int.Parse(s), null);
      }

      el = root.GetElement("desc");
      if (el != null)
      {
        description = el.Value;
        string url = el.GetAttribute("url");
        // The changelog link is optional even when a description exists.
        if(url != null)
          changelogUrl = new Uri(url, UriKind.Absolute);
      }

      // AssumeUniversal with AdjustToUniversal keeps the parsed time in UTC (Kind Utc), unlike the
      // history entries, which are converted to local time.
      releaseDate = DateTime.ParseExact(root.GetElement("date").Value, DATE_FORMAT,
        CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

      el = root.GetElement("size");
      // The element text is parsed with int.Parse, so non-numeric text throws.
      if (el != null)
        installationSize = int.Parse(el.Value);
    }

    public Version Version { get { return version; } }
    public Uri InstallerUrl { get { return installerUrl; } }
    public Version InstallerVersion { get { return installerVersion; } }
    public int? InstallerSize { get { return installerSize; } }
    public Uri UpdaterUrl { get { return updaterUrl; } }
    public Version UpdaterVersion { get { return updaterVersion; } }
    public int? UpdaterSize { get { return updaterSize; } }
    public Uri UpdatePackUrl { get { return updatePackUrl; } }
    public int? UpdatePackSize { get { return updatePackSize; } }
    public int? InstallationSize { get { return installationSize; } }
    public string Description { get { return description; } }
    public Uri ChangelogUrl { get { return changelogUrl; } }

    public DateTime ReleaseDate { get { return releaseDate; } }

    /// <summary>
    /// Lines appear only for downloads that are present, and the changelog URL is printed only when
    /// the description is not blank.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("Version: ").AppendLine(version.ToString());
      if (installerUrl != null)
        sb.Append("Installer version: ").Append(installerVersion).Append("; URL: ").AppendLine(installerUrl.ToString());

      if (updaterUrl != null)
        sb.Append("Updater version: ").Append(updaterVersion).Append("; URL: ").AppendLine(updaterUrl.ToString());

      if (updatePackUrl != null)
        sb.Append("Update URL: ").AppendLine(updatePackUrl.ToString());

      if (!string.IsNullOrWhiteSpace(description))
      {
        if (changelogUrl != null)
          sb.Append("Changes URL: ").AppendLine(changelogUrl.ToString());
        sb.Append("Description:").AppendLine(description);
      }

      sb.Append("Date: ").Append(releaseDate);
      return sb.ToString(); 
    }

    /// <summary>
    /// Writes into the caller's element rather than creating one, using the constructor's names so
    /// the result can be parsed back.
    /// </summary>
    public void SaveXml(NanoXmlElement el)
    {
      el.AppendElement("number", version);
      if (installerUrl != null)
      {
        NanoXmlElement child = el.AppendElement("install_url", installerUrl.ToString());
        child.AddAttribute("ver", installerVersion);
        if (installerSize.HasValue)
          child.AddAttribute("size", installerSize.Value);
      }

      if (updaterUrl != null)
      {
        NanoXmlElement child = el.AppendElement("update_url", updaterUrl.ToString());
        child.AddAttribute("ver", updaterVersion);
        if (updaterSize.HasValue)
          child.AddAttribute("size", updaterSize.Value);
      }

      if (updatePackUrl != null)
      {
        NanoXmlElement child = el.AppendElement("pack_url", updatePackUrl.ToString());
        if (updatePackSize.HasValue)
          child.AddAttribute("size", updatePackSize.Value);
      }

      // The check is IsNullOrEmpty here but IsNullOrWhiteSpace in ToString, so a whitespace-only
      // description is saved but not printed. The changelog URL lives on the desc element, so it
      // is not saved when the description is empty.
      if (!string.IsNullOrEmpty(description))
      {
        NanoXmlElement descEl = el.AppendElement("desc", description);
        if (changelogUrl != null)
          descEl.AddAttribute("url", changelogUrl.ToString());
      }

      // The same DATE_FORMAT and invariant culture are used as in parsing, and releaseDate is
      // already UTC. Reading the text back with AssumeUniversal therefore restores the same
      // instant.
      el.AppendElement("date", releaseDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
      if (installationSize.HasValue)
        el.AppendElement("size", installationSize.Value);
    }
  }
}
