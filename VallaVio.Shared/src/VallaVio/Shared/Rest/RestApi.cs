/*
 * Provides a single shared client for an XML-returning REST service, along with project web links
 * and crash or problem report dialogs. Init builds the one instance from an app identity and
 * records the calling thread's synchronization context; Instance throws until Init has run. Each
 * call builds a URL from a method name and query arguments and configures an HttpWebRequest with
 * the authorization header, user agent and timeout. DoWebRequest then sends it and turns the
 * outcome into a RestResponse holding either the parsed root element or a failure status.
 * RegisterTopLevelExceptionHandling routes unhandled WinForms thread and app-domain exceptions to
 * the crash dialog of the live instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VallaVio.NanoXml;
using VallaVio.Shared.Rest.Responses;
using VallaVio.Shared.Rest.WinForms;

namespace VallaVio.Shared.Rest
{
   public class RestApi
   {
      /// <summary>
      /// Each format's {0} is filled with identity.AppId, so the resulting link depends on the
      /// identity passed to Init.
      /// </summary>
      private const string URL_PROJECT_FORMAT = "https://www.vendor-site.example/projects/{0}";
      private const string URL_DONATE_FORMAT = "https://www.vendor-site.example/projects/{0}/donate";
      private const string URL_HISTORY_FORMAT = "https://www.vendor-site.example/projects/{0}/history";
      private const string URL_FACEBOOK = "https://www.facebook.com/VendorPage/";
      private const string URL_WEB = "https://www.vendor-site.example";

      /// <summary>
      /// Holds the single instance; Init sets it, Cleanup clears it, and the static exception
      /// handlers read it.
      /// </summary>
      private static RestApi instance;
      private readonly IAppIdentity identity;
      /// <summary>
      /// Captured once, on the thread that constructs the instance, unless
      /// InitSynchronizationContext is called again later.
      /// </summary>
      private SynchronizationContext context;

      public static RestApi Instance
      {
         get
         {
            if (instance == null)
               throw new Exception("RestApi is not initialized. Consider calling RestApi.Init(appIdentity)");

            return instance;
         }
      }

      /// <summary>
      /// Only the first call uses its identity; later calls return the existing instance unchanged
      /// until Cleanup resets it to null.
      /// </summary>
      public static RestApi Init(IAppIdentity identity)
      {
         if (instance != null)
            return instance;

         instance = new RestApi(identity);
         return instance;
      }

      private RestApi(IAppIdentity identity)
      {
         this.identity = identity;
         InitSynchronizationContext();
      }

      public IAppIdentity Identity
      {
         get { return identity; }
      }

      public SynchronizationContext Context
      {
         get { return context; }
      }

      public void Cleanup()
      {
         instance = null;
      }

      /// <summary>
      /// Authenticated GET with the short timeout; query arguments are appended to the URL by
      /// BuildUrl.
      /// </summary>
      public RestResponse<NanoXmlElement> CallMethodGet(string methodName, Dictionary<string, string> args)
      {
         // A non-null pre-check message stops the call before any request is built and comes back
         // as a Forbidden response.
         string preCheckStatus = DoPreRequestCheckAll();
         if (preCheckStatus != null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Forbidden, preCheckStatus);

         HttpWebRequest request = CreateRequestGet(methodName, args);
         if (request == null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Failed to configure HttpWebRequest");

         return DoWebRequest(request);
      }

      /// <summary>
      /// Skips the pre-check and the authorization header, but still uses the same base URL, no
      /// redirects, no keep-alive and the same user agent; the request timeout is left at its
      /// default.
      /// </summary>
      public RestResponse<NanoXmlElement> CallMethodGetAnonymous(string methodName, Dictionary<string, string> args)
      {
         HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BuildUrl(methodName, args));
         request.Method = "GET";
         request.AllowAutoRedirect = false;
         request.KeepAlive = false;
         request.UserAgent = "VallaVio.RestClient/" + Assembly.GetEntryAssembly().GetName().Version;

         return DoWebRequest(request);
      }

      public RestResponse<NanoXmlElement> CallMethodPost(string methodName, byte[] postData, string mimeType)
      {
         string preCheckStatus = DoPreRequestCheckAll();
         if (preCheckStatus != null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Forbidden, preCheckStatus);

         HttpWebRequest request = CreateRequestPost(methodName);
         if (request == null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Failed to configure HttpWebRequest");

         // The raw bytes and MIME type are wrapped so DoWebRequest can write them to the request
         // body before sending.
         return DoWebRequest(request, new SimplePostData(postData, mimeType));
      }

      public RestResponse<NanoXmlElement> CallMethodPost(string methodName, HttpPostBuilder postBuilder)
      {
         string preCheckStatus = DoPreRequestCheckAll();
         if (preCheckStatus != null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Forbidden, preCheckStatus);

         HttpWebRequest request = CreateRequestPost(methodName);
         if (request == null)
            return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Failed to configure HttpWebRequest");

         return DoWebRequest(request, postBuilder);
      }

      public string ProjectUrl
      {
         get { return string.Format(URL_PROJECT_FORMAT, identity.AppId); }
      }

      public string DonateUrl
      {
         get { return string.Format(URL_DONATE_FORMAT, identity.AppId); }
      }

      public string HistoryUrl
      {
         get { return string.Format(URL_HISTORY_FORMAT, this.identity.AppId); }
      }

      public string FacebookUrl
      {
         get { return URL_FACEBOOK; }
      }

      public string WebUrl
      {
         get { return URL_WEB; }
      }

      private const string SERVER_URL = "https://api.vendor-site.example/api/1.0/";
      private const string AUTH_HEADER_FORMAT_FREE = "Broken id=\"{0}\"";
      private const string METHOD_AUTH = "echo";

      private static string BuildUrl(string methodName, Dictionary<string, string> args)
      {
         // An environment variable overrides the base address; because the method name is appended
         // directly, that override must end with a path separator.
         StringBuilder uri = new StringBuilder(Environment.GetEnvironmentVariable("VALLAVIO_SERVER_URL") ?? SERVER_URL);
         uri.Append(methodName);

         bool pairWritten = false;

         if (args != null)
            foreach (KeyValuePair<string, string> pair in args)
            {
               // Only values are escaped, not keys; for example, method "echo" with {q: "a b"}
               // gives the base address plus "echo?q=a%20b".
               uri.Append(pairWritten ? '&' : '?');
               uri.Append(pair.Key);
               uri.Append('=');
               uri.Append(Uri.EscapeDataString(pair.Value));

               pairWritten = true;
            }
         
         return uri.ToString();
      }

      private bool PrepareWebRequest(HttpWebRequest request, bool isLongRequest, string serial = null)
      {
         // The app id is formatted into the Authorization header on every request prepared here.
         request.Headers["Authorization"] = string.Format(AUTH_HEADER_FORMAT_FREE, identity.AppId);

         request.AllowAutoRedirect = false;
         request.KeepAlive = false;

         // Force authorization header
         request.PreAuthenticate = true;
         request.UseDefaultCredentials = false;

         // Custom user-agent
         request.UserAgent = "VallaVio.RestClient/" + Assembly.GetEntryAssembly().GetName().Version;

         // timeouts
         request.Timeout = isLongRequest ? 30000 : 5000; // 30 sec or 5

         return true;
      }

      private HttpWebRequest CreateRequestGet(string methodName, Dictionary<string, string> args, string serial = null)
      {
         HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BuildUrl(methodName, args));
         request.Method = "GET";

         if (!PrepareWebRequest(request, false, serial))
            return null;

         return request;
      }

      private HttpWebRequest CreateRequestPost(string methodName, string serial = null)
      {
         HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BuildUrl(methodName, null));
         request.Method = "POST";

         if (!PrepareWebRequest(request, true, serial))
            return null;

         return request;
      }

      /// <summary>
      /// The target parameter does not affect the result; status, body and content type alone
      /// decide the response.
      /// </summary>
      private RestResponse<NanoXmlElement> DoWebRequest(HttpWebRequest request, IPostData postData = null, UpdateTarget target = UpdateTarget.Runtime)
      {
         HttpWebResponse response = null;

         try
         {
            try
            {
               if (postData != null)
                  postData.BuildRequest(request);
               response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
               // HTTP error statuses arrive as ProtocolError with a response attached, so their
               // body is still read and parsed; any other failure, such as DNS or timeout, ends as
               // NetworkFailure.
               if (e.Status == WebExceptionStatus.ProtocolError)
                  response = (HttpWebResponse)e.Response;
               else
                  return new RestResponse<NanoXmlElement>(RestResponseStatus.NetworkFailure, e.Message);
            }

            // The comparison is exact, so a content type carrying parameters such as a charset
            // does not match and is treated as a failure.
            if (response.ContentType != "application/xml")
               return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Invalid MIME-type: " + response.ContentType, response.StatusCode);

            string xml = new StreamReader(response.GetResponseStream()).ReadToEnd();
            if (string.IsNullOrEmpty(xml))
               return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "No content returned.", response.StatusCode);

            try
            {
               NanoXmlDocument doc = new NanoXmlDocument(xml);
               // For 401 and 403, the message comes from the "msg" attribute of the root element,
               // so the body must still be valid XML for this branch.
               if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                  return new RestResponse<NanoXmlElement>(RestResponseStatus.AuthFailed,
                     doc.DocumentElement.GetAttribute("msg"), response.StatusCode);

               // Every other status, 4xx and 5xx included, is returned with its code and the root
               // element, and the caller decides what it means.
               return new RestResponse<NanoXmlElement>(response.StatusCode, doc.DocumentElement);
            }
            catch (NanoXmlParsingException)
            {
               return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Unable to parse content.");
            }
            catch (Exception e)
            {
               return new RestResponse<NanoXmlElement>(RestResponseStatus.Failed, "Internal exception: " + e.Message);
            }
         }
         finally
         {
            // Closing in finally releases the connection on every return path, including the early
            // failure returns above.
            if (response != null)
               response.Close();
         }
      }

      private enum UpdateTarget
      {
         None,
         Startup,
         Runtime,
         SerialCheck
      }

      private string DoPreRequestCheckAll()
      {
         return null;
      }

      private CrashType DefaultCrashType
      {
         get
         {
            if (!identity.CanRestart)
               return CrashType.Terminate;

            return CrashType.AllowRestart;
         }
      }

      private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
        if (instance == null)
            return;
         
         // Only terminating exceptions use the default crash type; non-terminating ones are marked
         // SilentlyIgnore.
         CrashReport report = new CrashReport("Domain Exception Handler", "Domain-level catch. Critical: " + e.IsTerminating, e.IsTerminating ? instance.DefaultCrashType : CrashType.SilentlyIgnore);
         report.Exception = e.ExceptionObject as Exception;

         // A null owner makes SendCrashReport fall back to the identity's main window.
         instance.SendCrashReport(report, (IWin32Window)null);
      }

      public void InitSynchronizationContext()
      {
         context = SynchronizationContext.Current;
      }

      public void SendCrashReport(CrashReport report, IWin32Window owner)
      {
         // When the identity also has no main window, the form is shown modally without an owner.
         if (owner == null)
            owner = identity.MainWindow;

         using (CrashReportForm form = new CrashReportForm(identity, report, report.CrashType))
            if(owner != null)
               form.ShowDialog(owner);
            else
               form.ShowDialog();
      }

      public void SendProblemReport(IWin32Window owner)
      {
         if (owner == null)
            owner = identity.MainWindow;

         using (ProblemReportForm form = new ProblemReportForm())
            if (owner != null)
               form.ShowDialog(owner);
            else
               form.ShowDialog();
      }

      public void SendCrashReport(CrashReport report, System.Windows.Window owner)
      {
         // The WPF overload passes the owner straight to the view model without the main-window
         // fallback used by the WinForms overload.
         new WPF.CrashReportViewModel(report, owner).Window.ShowDialog();
      }

      public void SendProblemReport(System.Windows.Window owner)
      {
         new WPF.ProblemReportViewModel(owner).Window.ShowDialog();
      }

      public static void RegisterTopLevelExceptionHandling()
      {
         // WinForms accepts this mode only before any window or control is created, so this method
         // has to run early at startup.
         Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
         Application.ThreadException += ApplicationOnThreadException;
         // Both handlers are static and return without doing anything until Init has set the
         // instance.
         AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
      }

      private static void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs e)
      {
         if (instance == null)
            return;
         
         // UI thread exceptions always use the identity-based default crash type, because this
         // handler has no terminating flag.
         CrashReport report = new CrashReport("Application Thread Exception Handler", "Application thread-level catch", instance.DefaultCrashType);
         report.Exception = e.Exception;

         instance.SendCrashReport(report, (IWin32Window)null);
      }
   }
}
