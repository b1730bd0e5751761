namespace VallaVio.Shared.Controls {
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Item drag start, hover and drop. A handler sets Effect: at the start a value other than None
  /// starts the drag, while hovering it is handed back to the drag source.
  /// </summary>
  public class ItemDragEventArgs: EventArgs {
    private DragEventArgs dragEventArgs;
    private BrokenListItem item;
    private ItemDropPosition position;

    public ItemDragEventArgs(DragEventArgs dragEventArgs, BrokenListItem item, ItemDropPosition position) {
      this.dragEventArgs = dragEventArgs;
      this.item = item;
      this.position = position;
      Effect = dragEventArgs.Effect;
    }

    public ItemDragEventArgs(BrokenListItem item) {
      this.item = item;
      Effect = DragDropEffects.None;
    }

    /// <summary>
    /// The WinForms drag data (null at the drag start).
    /// </summary>
    public DragEventArgs DragEventArgs {
      get { return dragEventArgs; }
    }

    public BrokenListItem Item {
      get { return item; }
    }

    public ItemDropPosition Position {
      get { return position; }
    }

    public DragDropEffects Effect { get; set; }
  }
}
