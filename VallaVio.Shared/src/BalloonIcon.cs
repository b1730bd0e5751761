/// <summary>
///     Icon used in tooltip
/// </summary>
public enum BalloonIcon    {
	/// <summary>
	///     No icon
	/// </summary>
    None,

    /// <summary>
    ///     Error
    /// </summary>
    Error,

    /// <summary>
    ///     Information
    /// </summary>
    Info,

    /// <summary>
    ///     Warning
    /// </summary>
    Warning,

    /// <summary>
    ///     User icon
    /// </summary>
    User,
}
