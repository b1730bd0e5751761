using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using VallaVio.Shared.Rest;
using VallaVio.Shared.Rest.Responses;
using Xunit;

namespace VallaVio.Tests.Rest
{
  public class RestApiTests : IDisposable
  {
    private readonly ServiceFixture service = new ServiceFixture();

    public void Dispose()
    {
      service.Dispose();
    }

    [Fact]
    public void UpdateCheckAnswersTheLatestReleaseOfTheBranch()
    {
      // 2.2.0 is on the beta branch, so the latest release on the default branch is 2.1.0.
      RestResponse<VersionResponse> stable = VersionResponse.Get();
      Assert.Equal(RestResponseStatus.Ok, stable.Status);
      Assert.Equal(new Version(2, 1, 0), stable.Result.Version);
      Assert.Equal(new DateTime(2024, 2, 20, 13, 45, 0, DateTimeKind.Utc), stable.Result.ReleaseDate);
      // Installer address and size come from install_url, the changelog address from the url
      // attribute of desc.
      Assert.Equal(new Uri("http://127.0.0.1/setup-2.1.0.exe"), stable.Result.InstallerUrl);
      Assert.Equal(1000, stable.Result.InstallerSize);
      Assert.Equal(new Uri("http://127.0.0.1/changes/2.1.0"), stable.Result.ChangelogUrl);

      RestResponse<VersionResponse> beta = VersionResponse.Get(7, "beta");
      Assert.Equal(new Version(2, 2, 0), beta.Result.Version);
      // The beta release has no install_url, so InstallerUrl stays null.
      Assert.Null(beta.Result.InstallerUrl);

      // No release on the branch comes back as a Failed status carrying the service's text, not as
      // an exception.
      RestResponse<VersionResponse> none = VersionResponse.Get(0, "nightly");
      Assert.Equal(RestResponseStatus.Failed, none.Status);
      Assert.Equal("No release on branch nightly", none.ErrorDescription);
    }

    [Fact]
    public void HistoryListsTheBranchReleasesInTheServiceOrder()
    {
      RestResponse<HistoryResponse> history = HistoryResponse.Get();
      Assert.Equal(RestResponseStatus.Ok, history.Status);
      // The data file lists 2.0.0 first, yet the reply comes newest first, and 2.2.0 is left out
      // because it is on beta.
      Assert.Equal(new[] { "2.1.0", "2.0.0" }, history.Result.History.Select(v => v.Version.ToString()));
      Assert.Equal("Reset settings", history.Result.History[0].ImportantChanges);
      // Turned to UTC before comparing, so the check holds whatever kind the parsed date carries.
      Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0, DateTimeKind.Utc), history.Result.History[1].ReleaseDate.ToUniversalTime());
    }

    [Fact]
    public void LikeCountsOnceAndTheSecondLikeIsNotAdded()
    {
      LikesResponse before = LikesResponse.GetLikes();
      Assert.Equal(RestResponseStatus.Ok, before.Status);
      Assert.Equal(5, before.Likes);
      Assert.True(before.CanLike);

      Assert.Equal(LikeResult.Ok, LikesResponse.AddLike());
      // The second like from the same app id is refused as NotAdded, so the count rises by one
      // only.
      Assert.Equal(LikeResult.NotAdded, LikesResponse.AddLike());

      LikesResponse after = LikesResponse.GetLikes();
      Assert.Equal(6, after.Likes);
      Assert.False(after.CanLike);
    }

    [Fact]
    public void RefusedAndBrokenRepliesBecomeStatusesNotExceptions()
    {
      using (BadServer bad = new BadServer())
      {
        // The next call uses the new address without RestApi being set up again.
        Environment.SetEnvironmentVariable("VALLAVIO_SERVER_URL", bad.Url);
        RestResponse<VersionResponse> forbidden = VersionResponse.Get();
        // A 403 becomes AuthFailed, with the msg attribute as the description and the HTTP code
        // kept.
        Assert.Equal(RestResponseStatus.AuthFailed, forbidden.Status);
        Assert.Equal("Key revoked", forbidden.ErrorDescription);
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);

        // The method name becomes the path after /api/, which BadServer answers as text/html.
        var mime = RestApi.Instance.CallMethodGetAnonymous("html", null);
        Assert.Equal(RestResponseStatus.Failed, mime.Status);
        Assert.StartsWith("Invalid MIME-type", mime.ErrorDescription);

        // An unclosed element fails the parse, reported as a status with a fixed message.
        var garbled = RestApi.Instance.CallMethodGetAnonymous("garbled", null);
        Assert.Equal(RestResponseStatus.Failed, garbled.Status);
        Assert.Equal("Unable to parse content.", garbled.ErrorDescription);
      }

      // FreePort releases the port it found, so nothing answers on it and every call meets a
      // network failure.
      Environment.SetEnvironmentVariable("VALLAVIO_SERVER_URL", "http://127.0.0.1:" + ServiceFixture.FreePort() + "/api/1.0/");
      Assert.Equal(RestResponseStatus.NetworkFailure, VersionResponse.Get().Status);
      Assert.Equal(RestResponseStatus.NetworkFailure, HistoryResponse.Get().Status);
      Assert.Equal(RestResponseStatus.NetworkFailure, LikesResponse.GetLikes().Status);
      // AddLike reports a failed call as Error rather than a status.
      Assert.Equal(LikeResult.Error, LikesResponse.AddLike());
    }

    /// <summary>Answers "latest" with 403 and a msg, "html" as text/html, "garbled" with broken XML.</summary>
    private sealed class BadServer : IDisposable
    {
      private readonly HttpListener listener = new HttpListener();
      private readonly Thread thread;
      /// <summary>
      /// Built at field initialization, so the URL is ready when the constructor adds it as the
      /// listener's prefix.
      /// </summary>
      public readonly string Url = "http://127.0.0.1:" + ServiceFixture.FreePort() + "/api/";

      public BadServer()
      {
        listener.Prefixes.Add(Url);
        listener.Start();
        // Serves requests one at a time on a background thread, so a stuck listener cannot keep
        // the test process alive.
        thread = new Thread(() =>
        {
          try
          {
            while (true)
            {
              HttpListenerContext ctx = listener.GetContext();
              // The method is the path after /api/: latest gets 403 with a msg, html gets a
              // text/html body, any other method gets XML cut off before its closing bracket.
              string method = ctx.Request.Url.AbsolutePath.Substring("/api/".Length);
              ctx.Response.StatusCode = method == "latest" ? 403 : 200;
              ctx.Response.ContentType = method == "html" ? "text/html" : "application/xml";
              byte[] body = Encoding.UTF8.GetBytes(method == "latest" ? "<error msg='Key revoked'/>" : method == "html" ? "<p>hi</p>" : "<reply count='1'");
              ctx.Response.OutputStream.Write(body, 0, body.Length);
              ctx.Response.Close();
            }
          }
          catch (Exception)
          {
            // closed
          }
        }) { IsBackground = true };
        thread.Start();
      }

      public void Dispose()
      {
        // Closing first unblocks GetContext; Join then waits at most 5 s for the thread.
        listener.Close();
        thread.Join(5000);
      }
    }
  }
}
