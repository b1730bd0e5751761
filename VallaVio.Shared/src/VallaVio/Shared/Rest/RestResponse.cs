/*
 * Holds the outcome of a REST call: either a success carrying a result, or an error status with a
 * description that CloneErrorResponse re-types for a caller expecting a different result type.
 */
using System.Net;

namespace VallaVio.Shared.Rest
{
  public struct RestResponse<T> where T: class
  {
    private HttpStatusCode statusCode;
    private RestResponseStatus status;
    private T result;
    private string errorDescription;

    internal RestResponse(HttpStatusCode statusCode, T result)
    {
      this.statusCode = statusCode;
      this.status = RestResponseStatus.Ok;
      this.result = result;
      errorDescription = null;
    }

    /// <summary>
    /// A statusCode of 0 means the failure had no HTTP status; Result is null here.
    /// </summary>
    internal RestResponse(RestResponseStatus status, string errorDescription, HttpStatusCode statusCode = 0)
    {
      this.status = status;
      this.statusCode = statusCode;
      result = null;
      this.errorDescription = errorDescription;
    }

    internal RestResponse<T2> CloneErrorResponse<T2>() where T2: class
    {
      return new RestResponse<T2>(status, errorDescription, statusCode);
    }

    public string ErrorDescription => errorDescription;
    public HttpStatusCode StatusCode => statusCode;
    public RestResponseStatus Status => status;
    public T Result => result;
  }
}
