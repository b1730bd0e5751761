/*
 * A group header in a list view: it holds its own item collection, relays item change
 * notifications to the owning list once attached, and measures and paints its header text with
 * either a shared themed renderer or plain text drawing in the list's font. The list sets the
 * owner and index through the explicit interface members. Until an owner is set, changes are not
 * relayed, and MeasureHeight and DrawGroupHeader read the list's settings, so they need the group
 * attached.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace VallaVio.Shared.Controls {
  /// <summary>
  /// Group item of the BrokenListView
  /// </summary>
  public class BrokenListGroup: IBrokenAbstractOwner, IBrokenAbstractItem<BrokenListView>, IBrokenAbstractCreator<BrokenListItem> {
    BrokenAbstractAddableCollection<BrokenListItem, BrokenListGroup> items;
    BrokenListView listView;
    string text;
    int itemIndex;
    #region private static VisualStyleRenderer headerRenderer
    /// <summary>
    /// Shared by all groups. It is created on the first call of CanUseThemesRenderer that finds
    /// visual styles supported, then reused.
    /// </summary>
    private static VisualStyleRenderer headerRenderer;
    #endregion

    #region private static bool CanUseThemesRenderer()
    /// <summary>
    /// Returns false before touching the renderer when visual styles are unsupported, so the
    /// renderer is only built where styles are available.
    /// </summary>
    private static bool CanUseThemesRenderer() {
      if (!VisualStyleRenderer.IsSupported)
        return false;

      if (headerRenderer == null)
        headerRenderer = new VisualStyleRenderer("ControlPanel", 5, 0);

      return true;
    }
    #endregion

    #region public BrokenListGroup(string text)
    /// <summary>
    /// Creates BrokenListGroup with specified text
    /// </summary>
    /// <param name="text">Text</param>
    public BrokenListGroup(string text): this() {
      this.text = text;
    }
    #endregion

    #region public BrokenListGroup()
    /// <summary>
    /// Creates BrokenListGroup
    /// </summary>
    public BrokenListGroup() {
      // The group passes itself to the collection as its owner.
      items = new BrokenAbstractAddableCollection<BrokenListItem, BrokenListGroup>(this);
    }
    #endregion

    #region IBrokenAbstractOwner
    /// <summary>
    /// Relays to the list only while attached. Notifications raised while detached are dropped and
    /// not replayed when the group is attached later.
    /// </summary>
    void IBrokenAbstractOwner.OnItemsChanged(ItemChangeAction action, object sender) {
      if (listView != null)
        ((IBrokenAbstractOwner)listView).OnItemsChanged(action, sender);
    }
    #endregion
    #region IBrokenAbstractCreator<BrokenListItem>
    BrokenListItem IBrokenAbstractCreator<BrokenListItem>.CreateItem(string text) {
      return new BrokenListItem(text);
    }
    #endregion
    #region IBrokenAbstractItem<BrokenListView>
    BrokenListView IBrokenAbstractItem<BrokenListView>.Owner {
      // Write-only. Setting null makes later notifications and Text changes stay local to the
      // group.
      set { listView = value; }
    }
    int IBrokenAbstractItem<BrokenListView>.ItemIndex {
      get { return itemIndex; }
      set { itemIndex = value; }
    }
    /// <summary>
    /// Cleared in OnRemove; nothing else in this class reads or sets it.
    /// </summary>
    internal object PositionCacheTag;
    void IBrokenAbstractItem<BrokenListView>.OnRemove() {
      PositionCacheTag = null;
    }
    #endregion

    #region public BrokenAbstractCollection<BrokenListItem, BrokenListGroup> Items
    /// <summary>
    /// Gets a collection of items of this group
    /// </summary>
    [Browsable(false)]
    public BrokenAbstractCollection<BrokenListItem, BrokenListGroup> Items {
      get { return items; }
    }
    #endregion
    #region public string Text
    /// <summary>
    /// Text of the group
    /// </summary>
    public string Text {
      get {
        return text;
      }
      set {
        // Assigning the current text returns early, so no change notification fires.
        if (text == value)
          return;

        text = value;
        // Goes through this group's own OnItemsChanged, so the list receives the group itself as
        // the sender with ItemChanged.
        if (listView != null) 
          ((IBrokenAbstractOwner)this).OnItemsChanged(ItemChangeAction.ItemChanged, this);
      }
    }
    #endregion

    #region public int MeasureHeight(Graphics g)
    public int MeasureHeight(Graphics g) {
      // Needs the group attached to a list, since listView is used without a null check. The
      // themed height follows the measured text, which the renderer refuses when empty, while the
      // fallback uses only the font height, so empty text still gets one line.
      if (listView.GroupsUseThemes && CanUseThemesRenderer() && !string.IsNullOrEmpty(text))
        return headerRenderer.GetTextExtent(g, text, TextFormatFlags.Default).Height + listView.GroupPadding.Vertical;

      return listView.GroupsFont.Height + listView.GroupPadding.Vertical;
    }
    #endregion
    #region public void DrawGroupHeader(Graphics g, Rectangle bounds)
    /// <summary>
    /// Both branches inset bounds by GroupPadding. For example, 200x30 bounds with padding 4 on
    /// every side give a 192x22 text area at (X+4, Y+4). The themed branch greys text when the list
    /// is disabled, while the fallback always uses the HotTrack color.
    /// </summary>
    public void DrawGroupHeader(Graphics g, Rectangle bounds) {
      if (listView.GroupsUseThemes && CanUseThemesRenderer()) {
        headerRenderer.DrawText(g,
          new Rectangle(bounds.X + listView.GroupPadding.Left, bounds.Y + listView.GroupPadding.Top,
          bounds.Width - listView.GroupPadding.Horizontal, bounds.Height - listView.GroupPadding.Vertical),
          text, !listView.Enabled, TextFormatFlags.WordEllipsis);
      }
      else {
        TextRenderer.DrawText(g, text, listView.GroupsFont,
          new Rectangle(bounds.X + listView.GroupPadding.Left, bounds.Y + listView.GroupPadding.Top,
          bounds.Width - listView.GroupPadding.Horizontal, bounds.Height - listView.GroupPadding.Vertical),
          SystemColors.HotTrack, TextFormatFlags.WordEllipsis);
      }
    }
    #endregion

    #region public override string ToString
    public override string ToString() {
      // Text "Fruit" gives "Group: Fruit"; null text gives "Group: ".
      return "Group: " + text;
    }
    #endregion

    #region public int Index
    /// <summary>
    /// Returns the index the owning list assigned through ItemIndex, or 0 if none has been
    /// assigned.
    /// </summary>
    [Browsable(false)]
    public int Index {
      get { return itemIndex; }
    }
    #endregion
  }
}
