namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Item kept by a BrokenAbstractCollection: the collection sets its owner and slot index, and
  /// calls OnRemove when the item leaves.
  /// </summary>
  public interface IBrokenAbstractItem<TOwner> {
    TOwner Owner { set; }

    int ItemIndex { get; set; }

    void OnRemove();
  }
}
