/*
 * Collection whose insert, remove, replace and clear overrides keep each item's Owner and
 * ItemIndex in step with its position, then notify the owner. An outgoing item gets Owner null and
 * ItemIndex -1, and its OnRemove is called before the base removal, so it is still in the list
 * when it reacts.
 */
namespace VallaVio.Shared.Controls {
  using System.Collections.ObjectModel;

  public class BrokenAbstractCollection<TItem, TOwner>: Collection<TItem> where TItem: class, IBrokenAbstractItem<TOwner> where TOwner: class, IBrokenAbstractOwner {
    protected TOwner owner;

    public BrokenAbstractCollection(TOwner owner) {
      this.owner = owner;
    }

    protected override void ClearItems() {
      foreach (TItem item in this) {
        item.Owner = null;
        item.ItemIndex = -1;
        item.OnRemove();
      }

      base.ClearItems();

      // ClearItems sends one ItemRemoved notice for the whole batch, not one per item.
      owner.OnItemsChanged(ItemChangeAction.ItemRemoved, owner);
    }

    protected override void InsertItem(int index, TItem item) {
      base.InsertItem(index, item);

      item.Owner = owner;
      // Every item from index on is renumbered: inserting at 1 into [a, b, c] moves b and c to 2
      // and 3.
      for (int i = index; i < Count; i++)
        Items[i].ItemIndex = i;

      owner.OnItemsChanged(ItemChangeAction.ItemAdded, owner);
    }

    protected override void RemoveItem(int index) {
      this[index].Owner = null;
      this[index].ItemIndex = -1;
      this[index].OnRemove();

      base.RemoveItem(index);

      for (int i = index; i < Count; i++)
        Items[i].ItemIndex = i;

      owner.OnItemsChanged(ItemChangeAction.ItemRemoved, owner);
    }

    protected override void SetItem(int index, TItem item) {
      this[index].Owner = null;
      this[index].ItemIndex = -1;
      this[index].OnRemove();

      base.SetItem(index, item);

      this[index].Owner = owner;
      this[index].ItemIndex = index;

      owner.OnItemsChanged(ItemChangeAction.ItemChanged, owner);
    }
  }
}
