namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Owner of a BrokenAbstractCollection, told after every change of its items.
  /// </summary>
  public interface IBrokenAbstractOwner {
    void OnItemsChanged(ItemChangeAction action, object sender);
  }
}
