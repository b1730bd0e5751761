// Stand-in for the maker's web service that RestApi (VallaVio.Shared.Rest) calls, which cannot be
// reached here. It serves the methods the callers use (latest, history, getlikes, like, report) on
// 127.0.0.1 with System.Net.HttpListener, written from the callers and ../shared/specs/web-service.md:
// releases come from a data file (releases.xml, read on every request), likes are counted per app
// id in memory with the callers who liked (one like per remote address), and each report is stored
// as received, one folder per report with one file per multipart part (split by the
// Microsoft.AspNetCore.WebUtilities package's MultipartReader). Every reply is
// "application/xml"; a refusal is 401/403/4xx with a "msg" attribute on the root.
//   mono VallaVio.WebServiceStub.exe [--prefix URL] [--data FILE] [--reports DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace VallaVio.Stubs
{
  public sealed class WebServiceStub : IDisposable
  {
    public const string DefaultPrefix = "http://127.0.0.1:8790/api/1.0/";

    private readonly HttpListener listener = new HttpListener();
    private readonly string basePath;
    private readonly Thread thread;
    private readonly Dictionary<string, HashSet<string>> likers = new Dictionary<string, HashSet<string>>();
    private int reportCount;

    public string Prefix { get; }
    public string DataFile { get; }
    public string ReportsDir { get; }

    private WebServiceStub(string prefix, string dataFile, string reportsDir)
    {
      Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
      DataFile = Path.GetFullPath(dataFile);
      ReportsDir = Path.GetFullPath(reportsDir);
      basePath = new Uri(Prefix).AbsolutePath;
      Directory.CreateDirectory(ReportsDir);
      listener.Prefixes.Add(Prefix);
      listener.Start();
      thread = new Thread(Serve) { IsBackground = true, Name = "WebServiceStub" };
      thread.Start();
    }

    /// <summary>Starts serving at once; Dispose stops it.</summary>
    public static WebServiceStub Start(string prefix, string dataFile, string reportsDir)
    {
      return new WebServiceStub(prefix, dataFile, reportsDir);
    }

    public void Dispose()
    {
      listener.Close();
      thread.Join(5000);
    }

    public static int Main(string[] args)
    {
      string prefix = DefaultPrefix, reports = "reports";
      string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "releases.xml");
      if (args.Length % 2 != 0)
      {
        Console.Error.WriteLine("usage: VallaVio.WebServiceStub.exe [--prefix URL] [--data FILE] [--reports DIR]");
        return 2;
      }
      for (int i = 0; i < args.Length; i += 2)
        switch (args[i])
        {
          case "--prefix": prefix = args[i + 1]; break;
          case "--data": data = args[i + 1]; break;
          case "--reports": reports = args[i + 1]; break;
          default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
        }

      using (WebServiceStub stub = Start(prefix, data, reports))
      {
        Console.WriteLine("Serving {0} (data {1}, reports in {2}); Ctrl+C stops.", stub.Prefix, stub.DataFile, stub.ReportsDir);
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
      }
      return 0;
    }

    // One request at a time, so the state needs no locks.
    private void Serve()
    {
      while (true)
      {
        HttpListenerContext ctx;
        try { ctx = listener.GetContext(); }
        catch (Exception) { return; } // closed

        int status;
        XElement reply;
        try { status = Handle(ctx.Request, out reply); }
        catch (Exception e) when (e is FormatException || e is IOException) { status = 400; reply = Error(e.Message); }
        catch (Exception e) { status = 500; reply = Error(e.Message); }

        try
        {
          byte[] body = new UTF8Encoding(false).GetBytes(reply.ToString(SaveOptions.DisableFormatting));
          ctx.Response.StatusCode = status;
          ctx.Response.ContentType = "application/xml";
          ctx.Response.ContentLength64 = body.Length;
          ctx.Response.OutputStream.Write(body, 0, body.Length);
          ctx.Response.Close();
          Console.Error.WriteLine("[webservice-stub] {0} {1} -> {2}", ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, status);
        }
        catch (Exception e) { Console.Error.WriteLine("[webservice-stub] reply failed: " + e.Message); }
      }
    }

    private int Handle(HttpListenerRequest req, out XElement reply)
    {
      string path = req.Url.AbsolutePath;
      string method = path.StartsWith(basePath) ? path.Substring(basePath.Length).Trim('/') : null;
      bool post = method == "report";
      if (method != "latest" && method != "history" && method != "getlikes" && method != "like" && !post)
        return Fail(404, "Unknown method: " + path, out reply);
      if (req.HttpMethod != (post ? "POST" : "GET"))
        return Fail(405, req.HttpMethod + " is not allowed for " + method, out reply);

      string appId;
      if (method == "latest" || post)
      {
        // CallMethodGet/CallMethodPost send: Authorization: Broken id="<AppId>"
        string auth = req.Headers["Authorization"];
        if (auth == null)
          return Fail(401, "Authorization required", out reply);
        Match m = Regex.Match(auth, "^Broken id=\"([^\"]+)\"$");
        if (!m.Success)
          return Fail(403, "Invalid authorization: " + auth, out reply);
        appId = m.Groups[1].Value;
      }
      else
      {
        appId = req.QueryString["id"];
        if (string.IsNullOrEmpty(appId))
          return Fail(400, "Parameter id is required", out reply);
      }

      switch (method)
      {
        case "latest": return Latest(appId, req.QueryString["branch"] ?? "stable", out reply);
        case "history": return History(appId, req.QueryString["branch"] ?? "stable", out reply);
        case "report": return Report(appId, req, out reply);
      }

      if (!likers.TryGetValue(appId, out HashSet<string> who))
        likers[appId] = who = new HashSet<string>();
      // The requests carry no identity of the user but their address, so a caller is its address.
      string caller = req.RemoteEndPoint.Address.ToString();
      if (method == "like" && !who.Add(caller))
        return Fail(403, "Already liked", out reply);

      int start = (int?)FindApp(appId)?.Attribute("likes") ?? 0;
      reply = new XElement("likes", new XAttribute("count", start + who.Count),
        new XAttribute("isLiked", who.Contains(caller) ? "true" : "false"));
      return 200;
    }

    /// <summary>The data file's app with this id, else the one without an id, else null.</summary>
    private XElement FindApp(string appId)
    {
      XElement[] apps = XDocument.Load(DataFile).Root.Elements("app").ToArray();
      return apps.FirstOrDefault(a => (string)a.Attribute("id") == appId) ?? apps.FirstOrDefault(a => a.Attribute("id") == null);
    }

    /// <summary>The app's releases of one branch, oldest version first; null for an unknown app.</summary>
    private List<XElement> Releases(string appId, string branch)
    {
      return FindApp(appId)?.Elements("release").Where(r => ((string)r.Element("branch") ?? "stable") == branch)
        .OrderBy(r => Version.Parse(r.Element("number").Value)).ToList();
    }

    private int Latest(string appId, string branch, out XElement reply)
    {
      List<XElement> releases = Releases(appId, branch);
      if (releases == null)
        return Fail(403, "Unknown application id: " + appId, out reply);
      if (releases.Count == 0)
        return Fail(404, "No release on branch " + branch, out reply);
      reply = new XElement("latest", releases.Last().Elements());
      return 200;
    }

    // Newest release first, as a release history reads.
    private int History(string appId, string branch, out XElement reply)
    {
      List<XElement> releases = Releases(appId, branch);
      if (releases == null)
        return Fail(404, "Unknown application id: " + appId, out reply);
      releases.Reverse();
      reply = new XElement("history", releases.Select(r => new XElement("release", r.Elements())));
      return 200;
    }

    private int Report(string appId, HttpListenerRequest req, out XElement reply)
    {
      byte[] body;
      using (var ms = new MemoryStream())
      {
        req.InputStream.CopyTo(ms);
        body = ms.ToArray();
      }

      // A multipart body (HttpPostBuilder) is split into its parts; any other body (SimplePostData)
      // is one part named "body".
      var parts = new List<Tuple<string, string, byte[]>>();
      MediaTypeHeaderValue contentType;
      if (MediaTypeHeaderValue.TryParse(req.ContentType, out contentType) && contentType.MediaType.Equals("multipart/form-data", StringComparison.OrdinalIgnoreCase))
      {
        var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(contentType.Boundary).Value, new MemoryStream(body));
        MultipartSection section;
        while ((section = reader.ReadNextSectionAsync().GetAwaiter().GetResult()) != null)
        {
          ContentDispositionHeaderValue disposition;
          string name = ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out disposition)
            ? HeaderUtilities.RemoveQuotes(disposition.Name).Value : null;
          if (name == null || name.Trim('.') == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return Fail(400, "Part without a usable name: " + section.ContentDisposition, out reply);
          using (var content = new MemoryStream())
          {
            section.Body.CopyTo(content);
            parts.Add(Tuple.Create(name, section.ContentType ?? "text/plain", content.ToArray()));
          }
        }
      }
      else
        parts.Add(Tuple.Create("body", req.ContentType ?? "", body));

      string dir;
      do dir = Path.Combine(ReportsDir, (++reportCount).ToString("D4"));
      while (Directory.Exists(dir));
      Directory.CreateDirectory(dir);

      // Each part is a file of its own; _request.txt tells who sent it and each part's content type.
      var meta = new StringBuilder();
      meta.AppendFormat("app-id: {0}\nuser-agent: {1}\ncontent-type: {2}\n", appId, req.UserAgent, req.ContentType);
      foreach (var part in parts)
      {
        string file = part.Item1;
        for (int n = 1; File.Exists(Path.Combine(dir, file)); n++)
          file = part.Item1 + "." + n;
        File.WriteAllBytes(Path.Combine(dir, file), part.Item3);
        meta.AppendFormat("part: {0} ({1}, {2} bytes) -> {3}\n", part.Item1, part.Item2, part.Item3.Length, file);
      }
      File.WriteAllText(Path.Combine(dir, "_request.txt"), meta.ToString());

      reply = new XElement("report", new XAttribute("id", Path.GetFileName(dir)));
      return 200;
    }

    private static int Fail(int status, string msg, out XElement reply)
    {
      reply = Error(msg);
      return status;
    }

    private static XElement Error(string msg)
    {
      return new XElement("error", new XAttribute("msg", msg));
    }
  }
}
