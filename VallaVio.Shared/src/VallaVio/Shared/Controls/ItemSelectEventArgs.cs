namespace VallaVio.Shared.Controls {
  using System;

  /// <summary>
  /// Carries the item that was selected or checked; null when the selection was cleared.
  /// </summary>
  public class ItemSelectEventArgs: EventArgs {
    private BrokenListItem item;

    public ItemSelectEventArgs(BrokenListItem item) {
      this.item = item;
    }

    public BrokenListItem Item {
      get { return item; }
    }
  }
}
