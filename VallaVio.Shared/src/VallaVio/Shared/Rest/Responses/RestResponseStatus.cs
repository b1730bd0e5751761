using VallaVio.NanoXml;

namespace VallaVio.Shared.Rest.Responses {
  /// <summary>
  /// Rest calls status.
  /// </summary>
  public enum RestResponseStatus {

    /// <summary>
    /// Success.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// Failed network call.
    /// </summary>
    NetworkFailure,

    /// <summary>
    /// Internal API error. See ErrorMessage.
    /// </summary>
    Failed,

    /// <summary>
    /// Forbidden query. Invalid API key?
    /// </summary>
    Forbidden,

    /// <summary>
    /// Auth failed.
    /// </summary>
    AuthFailed,

  }
}
