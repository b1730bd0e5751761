namespace VallaVio.Shared.Rest {
  /// <summary>
  /// Exception restart types.
  /// </summary>
  public enum CrashType {

    /// <summary>
    /// Just show a note.
    /// </summary>
    JustReport = 0,

    /// <summary>
    /// Notify that app can not be restarted on the exception.
    /// </summary>
    Terminate,

    /// <summary>
    /// Application can be restarted on the exception.
    /// </summary>
    AllowRestart,

    /// <summary>
    /// A non-terminating exception: the reporter only closes, the application goes on.
    /// </summary>
    SilentlyIgnore

  }
}
