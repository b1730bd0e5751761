/*
 * Adds an Add(string) that asks the owner to build an item from text, inserts it through the base
 * bookkeeping and returns it.
 */
namespace VallaVio.Shared.Controls {
  public class BrokenAbstractAddableCollection<TItem, TOwner>: BrokenAbstractCollection<TItem, TOwner> where TItem: class, IBrokenAbstractItem<TOwner> where TOwner: class, IBrokenAbstractOwner, IBrokenAbstractCreator<TItem> {
    public BrokenAbstractAddableCollection(TOwner owner) : base(owner) {
    }

    public TItem Add(string text) {
      TItem item = owner.CreateItem(text);
      Add(item);

      return item;
    }
  }
}
