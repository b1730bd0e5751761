using VallaVio.NanoXml;
using VallaVio.Shared.Rest;

namespace VallaVio.Shared.Rest.Responses {
  /// <summary>
  /// Like operation result.
  /// </summary>
  public enum LikeResult {

    /// <summary>
    /// Like is successfully added/removed.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// Like is not added (already added/not found).
    /// </summary>
    NotAdded,

    /// <summary>
    /// Error. See Result and ErrorMessage.
    /// </summary>
    Error
  }
}
