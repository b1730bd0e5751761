using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using VallaVio.NanoXml;
using VallaVio.Shared.Rest.Responses;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// What a crash or problem report holds: where it comes from, the exception, the user's comment
  /// and the files to attach. BuildXml gives the text that is posted to the "report" method.
  /// </summary>
  public class CrashReport
  {
    private const string METHOD_REPORT = "report";

    private readonly List<string> attachments = new List<string>();

    public CrashReport(string source, string message, CrashType crashType)
    {
      Source = source;
      Message = message;
      CrashType = crashType;
    }

    public CrashReport(string source, string message): this(source, message, CrashType.JustReport)
    {
    }

    public string Source { get; }
    public string Message { get; }
    public CrashType CrashType { get; }
    public Exception Exception { get; set; }
    public string Comment { get; set; }

    /// <summary>
    /// Full paths of the files posted with the report as file0, file1, ...
    /// </summary>
    public List<string> Attachments
    {
      get { return attachments; }
    }

    public string BuildXml()
    {
      NanoXmlElement root = new NanoXmlElement("report");
      root.AppendElement("source", Source);
      root.AppendElement("message", Message);
      root.AppendElement("crash_type", CrashType);
      if (Exception != null)
        root.AppendChild(BuildExceptionXml(Exception));
      if (Comment != null)
        root.AppendElement("comment", Comment);

      return new NanoXmlDocument(root).ToString();
    }

    private static NanoXmlElement BuildExceptionXml(Exception exception)
    {
      NanoXmlElement el = new NanoXmlElement("exception");
      el.AddAttribute("type", exception.GetType().FullName);
      el.AppendElement("message", exception.Message);
      el.AppendElement("stack", exception.StackTrace);
      if (exception.InnerException != null)
        el.AppendChild(BuildExceptionXml(exception.InnerException));

      return el;
    }

    /// <summary>
    /// Posts the report with its attachments. Null on success, else the reason.
    /// </summary>
    public string SendReport()
    {
      HttpPostBuilder builder = new HttpPostBuilder();
      builder.Add(new HttpPostString("data", "application/xml", BuildXml(), Encoding.UTF8));
      builder.Add(new HttpPostString("version", "text/plain", Assembly.GetEntryAssembly().GetName().Version.ToString(), Encoding.UTF8));

      for (int i = 0; i < attachments.Count; i++)
        builder.Add(new HttpPostFileLink("file" + i, "application/octet-stream", attachments[i], null));

      RestResponse<NanoXmlElement> response = RestApi.Instance.CallMethodPost(METHOD_REPORT, builder);
      if (response.Status != RestResponseStatus.Ok)
        return response.ErrorDescription ?? response.Status.ToString();

      if (response.StatusCode != HttpStatusCode.OK)
        return response.Result.GetAttribute("msg") ?? "HTTP status " + (int)response.StatusCode;

      return null;
    }

    /// <summary>
    /// Opens the report text in Notepad and returns once it is up; the temporary file is deleted then.
    /// </summary>
    public void ShowReport()
    {
      string tempFile = Path.GetTempFileName();
      File.WriteAllText(tempFile, BuildXml());
      Process.Start(new ProcessStartInfo("notepad.exe", tempFile)).WaitForInputIdle();
      File.Delete(tempFile);
    }
  }
}
