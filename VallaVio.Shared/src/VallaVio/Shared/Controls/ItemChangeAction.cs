namespace VallaVio.Shared.Controls {
  /// <summary>
  /// What changed in an owner's items.
  /// </summary>
  public enum ItemChangeAction {
    ItemAdded,
    ItemRemoved,
    ItemChanged,
    Repaint,
    ColumnAutosizeChanged
  }
}
