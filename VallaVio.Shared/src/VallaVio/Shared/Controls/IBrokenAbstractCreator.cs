namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Builds an item from its text for BrokenAbstractAddableCollection.Add(string).
  /// </summary>
  public interface IBrokenAbstractCreator<TItem> {
    TItem CreateItem(string text);
  }
}
