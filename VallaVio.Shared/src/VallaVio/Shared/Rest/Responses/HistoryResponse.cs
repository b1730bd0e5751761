/*
 * Fetches an application's release history from the anonymous "history" method, sending the app id
 * and a branch that defaults to "stable". A transport-level failure is passed on unchanged. A
 * parsed reply with a non-200 HTTP status becomes a Failed response carrying its "msg" attribute.
 * On success, every child element of the reply becomes one VersionInfo, kept in reply order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Rest.Responses
{
  public class HistoryResponse
  {
    private const string METHOD_HISTORY = "history";

    public static RestResponse<HistoryResponse> Get(string branch = "stable")
    {
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      parameters.Add("id", RestApi.Instance.Identity.AppId);
      parameters.Add("branch", branch);

      var historyRes = RestApi.Instance.CallMethodGetAnonymous(METHOD_HISTORY, parameters);
      if (historyRes.Status != RestResponseStatus.Ok)
        return historyRes.CloneErrorResponse<HistoryResponse>();
      // Another HTTP status with a parsed reply fails with the reply's "msg".
      if (historyRes.StatusCode != HttpStatusCode.OK)
        return new RestResponse<HistoryResponse>(RestResponseStatus.Failed, historyRes.Result.GetAttribute("msg"), historyRes.StatusCode);

      return new RestResponse<HistoryResponse>(historyRes.StatusCode, new HistoryResponse(historyRes.Result)); 
    }

    public class VersionInfo
    {
      private Version version;
      private DateTime releaseDate;
      private string description;
      private string importantChanges;
      private string branch;

      /// <summary>
      /// "number" and "date" are required and their text must parse; the Version constructor and
      /// ParseExact throw on malformed input.
      /// </summary>
      internal VersionInfo(NanoXmlElement el)
      {
        version = new Version(el.GetElement("number").Value);
        el.GetValueIfExists("important", ref importantChanges);
        el.GetValueIfExists("desc", ref description);
        el.GetValueIfExists("branch", ref branch);
        // The format allows a one- or two-digit hour. AssumeUniversal without AdjustToUniversal
        // reads the text as UTC and then converts it to local time, so ReleaseDate here has local
        // Kind.
        releaseDate = DateTime.ParseExact(el.GetElement("date").Value, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
      }

      public Version Version { get { return version; } }
      public DateTime ReleaseDate { get { return releaseDate; } }
      public string Description { get { return description; } }
      public string ImportantChanges { get { return importantChanges; } }
      public string Branch { get { return branch; } }

      public override string ToString()
      {
        return version.ToString();
      }
    }

    private List<VersionInfo> history = new List<VersionInfo>();

    private HistoryResponse(NanoXmlElement root)
    {
      // Child elements are not filtered by name; each one is parsed as a version entry.
      foreach (NanoXmlElement historyEl in root.ChildElements)
        history.Add(new VersionInfo(historyEl));
    }

    public IReadOnlyList<VersionInfo> History { get { return history; } }

    public override string ToString()
    {
      // Each entry prints through VersionInfo.ToString, so two entries give "Versions (2): 1.0,
      // 1.1".
      return string.Format("Versions ({0}): {1}", history.Count, string.Join(", ", history)); 
    }
  }
}
