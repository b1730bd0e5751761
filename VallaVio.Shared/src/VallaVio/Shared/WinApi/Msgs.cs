namespace VallaVio.Shared.WinApi {
  /// <summary>
  /// Window message numbers.
  /// </summary>
  public static class Msgs {
    public const int WM_SETICON = 0x0080;
  }
}
