/*
 * Calls the anonymous "like" and "getlikes" methods for the current app id. AddLike reduces the
 * reply to a LikeResult. GetLikes wraps the reply so that callers read the count and whether a
 * like is still allowed.
 */
using System.Collections.Generic;
using System.Net;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Rest.Responses
{
  public class LikesResponse
  {
    private const string METHOD_LIKE = "like";
    private const string METHOD_GETLIKES = "getlikes";

    /// <summary>
    /// Status Ok with HTTP 200 gives Ok. Status Ok with any other HTTP code breaks out of the
    /// switch and gives Error. AuthFailed gives NotAdded. Every other status gives Error.
    /// </summary>
    public static LikeResult AddLike()
    {
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      parameters.Add("id", RestApi.Instance.Identity.AppId);

      RestResponse<NanoXmlElement> response = RestApi.Instance.CallMethodGetAnonymous(METHOD_LIKE, parameters);
      switch (response.Status)
      {
        case RestResponseStatus.Ok:
          if (response.StatusCode == HttpStatusCode.OK)
            return LikeResult.Ok;
          break;

        case RestResponseStatus.AuthFailed:
          return LikeResult.NotAdded;
      }

      return LikeResult.Error;
    }

    public static LikesResponse GetLikes()
    {
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      parameters.Add("id", RestApi.Instance.Identity.AppId);

      RestResponse<NanoXmlElement> response = RestApi.Instance.CallMethodGetAnonymous(METHOD_GETLIKES, parameters);
      return new LikesResponse(response);
    }

    public int Likes { get; }
    public bool CanLike { get; }

    public RestResponseStatus Status { get; }

    private LikesResponse(RestResponse<NanoXmlElement> response)
    {
      Status = response.Status;
      // On any failed status, Likes stays 0 and CanLike stays false, so callers should check
      // Status first.
      if (Status != RestResponseStatus.Ok)
        return;

      Likes = response.Result.GetAttributeSafe("count", int.Parse, 0);
      // CanLike is the inverse of "isLiked"; with the attribute missing, the fallback false makes
      // CanLike true.
      CanLike = !response.Result.GetAttributeSafe("isLiked", bool.Parse, false);
    }
  }
}
