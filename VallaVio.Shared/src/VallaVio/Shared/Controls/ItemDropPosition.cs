namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Where a dragged item would land relative to the item under the pointer.
  /// </summary>
  public enum ItemDropPosition {
    ItemItself,
    Before,
    After
  }
}
