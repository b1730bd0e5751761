/*
 * A value-type wrapper for one REST call's outcome. It holds either a result with status Ok, or a
 * status and error text, always with the HTTP status code.
 */
using System.Net;

namespace VallaVio.Shared.Rest.Responses
{
  public struct RestResponse<T> where T : class
  {
    private HttpStatusCode statusCode;
    private RestResponseStatus status;
    private T result;
    private string errorDescription;

    /// <summary>
    /// The success form always sets status Ok and leaves the error description null.
    /// </summary>
    internal RestResponse(HttpStatusCode statusCode, T result)
    {
      this.statusCode = statusCode;
      status = RestResponseStatus.Ok;

      this.result = result;
      errorDescription = null;
    }

    /// <summary>
    /// The error form never carries a result. Without a code argument, StatusCode is
    /// default(HttpStatusCode), i.e. 0.
    /// </summary>
    internal RestResponse(RestResponseStatus status, string errorDescription, HttpStatusCode statusCode = default(HttpStatusCode))
    {
      this.status = status;
      this.statusCode = statusCode;

      result = null;
      this.errorDescription = errorDescription;
    }

    /// <summary>
    /// Copies status, description and code into a response of another result type, dropping the
    /// result, so a failed raw call can be returned as a typed failure.
    /// </summary>
    internal RestResponse<T2> CloneErrorResponse<T2>() where T2 : class
    {
      return new RestResponse<T2>(status, errorDescription, statusCode);
    }

    public string ErrorDescription { get { return errorDescription; } }
    public HttpStatusCode StatusCode { get { return statusCode; } }
    public RestResponseStatus Status { get { return status; } }
    public T Result { get { return result; } }
  }
}
