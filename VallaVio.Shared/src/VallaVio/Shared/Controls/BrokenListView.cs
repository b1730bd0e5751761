/*
 * Lays out, paints and handles input for a scrollable list of items, which can be split under
 * group headers and aligned to columns drawn in a header outside the client area. Each change to
 * items, groups or settings leads to RearrangeContent, which measures rows into a list of
 * PositionCache entries holding unscrolled rectangles sorted by Y. Painting, hit tests, keyboard
 * moves and drag-and-drop all read that cache instead of the item collections, so the cache must
 * be rebuilt before they can see a change. Selection is kept as an index plus the item it points
 * to, and the two are brought back in step whenever the list changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VallaVio.Shared.Controls
{
  /// <summary>
  /// The owner and creator interfaces are implemented explicitly, so OnItemsChanged and the three
  /// CreateItem methods can be reached only through those interface types, not as public members of
  /// the control.
  /// </summary>
  public class BrokenListView: BrokenScrollableControl, IBrokenAbstractOwner, IBrokenAbstractCreator<BrokenListItem>,
    IBrokenAbstractCreator<BrokenListColumn>, IBrokenAbstractCreator<BrokenListGroup>
  {
    /// <summary>
    /// One laid-out row, either an item or a group header, in content coordinates: scroll offset is
    /// added when painting and subtracted when hit testing.
    /// </summary>
    private class PositionCache
    {
      public readonly BrokenListItem Item;
      public readonly BrokenListGroup Group;

      public int X;
      public int Y;
      public int Width;
      public int Height;
      /// <summary>
      /// Mark-and-sweep flag: RearrangeContent clears it on every entry, sets it again on each
      /// entry it lays out, and then removes the entries still false.
      /// </summary>
      public bool Active;

      /// <summary>
      /// Stays -1 for group entries, so index lookups such as GetPositionForItem never match a
      /// header.
      /// </summary>
      public int ItemIndex = -1;
      public int GroupIndex = -1;

      public PositionCache(BrokenListItem item)
      {
        ItemIndex = item.Index;
        Item = item;
      }

      public PositionCache(BrokenListGroup group)
      {
        Group = group;
        GroupIndex = group.Index;
      }

      /// <summary>
      /// Edges count as inside, so on the line shared by two adjacent rows the earlier entry in the
      /// Y-sorted cache wins. For example, with Y 40 and Height 20, y from 40 to 42 gives Before,
      /// 58 to 60 gives After, and 43 to 57 gives ItemItself.
      /// </summary>
      public bool HitTest(int x, int y, out ItemDropPosition position)
      {
        position = ItemDropPosition.ItemItself;

        if (x < X || y < Y || x > (X + Width) || y > (Y + Height))
          return false;

        if (y <= Y + 2)
          position = ItemDropPosition.Before;
        else if (y >= Y + Height - 2)
          position = ItemDropPosition.After;

        return true;
      }

      public Rectangle ToRectangle(int dx = 0, int dy = 0, int dw = 0, int dh = 0)
      {
        return new Rectangle(X + dx, Y + dy, Width + dw, Height + dh);
      }

      public override string ToString()
      {
        if (Item != null)
          return "Index: " + ItemIndex + " " + Item;

        if (Group != null)
          return "Index: " + GroupIndex + " " + Group;

        return base.ToString();
      }
    }

    /// <summary>
    /// AlwaysSelected keeps the current selection when a click lands on empty space. Disabled turns
    /// off mouse and keyboard selection and also stops hover tracking in OnMouseMove.
    /// </summary>
    public enum SelectionMode
    {
      Normal,
      AlwaysSelected,
      Disabled
    }

    /// <summary>
    /// Keys into the inherited Events list, one per event, so handlers are stored only for the
    /// events that have subscribers.
    /// </summary>
    private static readonly object OnItemSelect = new object();
    private static readonly object OnCheckedChanged = new object();
    private static readonly object OnItemDragStart = new object();
    private static readonly object OnItemDragOver = new object();
    private static readonly object OnItemDragDrop = new object();
    private static readonly object OnColumnClick = new object();

    /// <summary>
    /// Holds both items and group headers, re-sorted by Y after each layout. Entries are reused
    /// between passes through each item's PositionCacheTag.
    /// </summary>
    private List<PositionCache> positionCache = new List<PositionCache>();
    private BrokenAbstractAddableCollection<BrokenListItem, BrokenListView> items;
    private BrokenAbstractAddableCollection<BrokenListColumn, BrokenListView> columns;
    private BrokenAbstractAddableCollection<BrokenListGroup, BrokenListView> groups;

    private int selectedIndex = -1;
    private BrokenListItem selectedItem;

    private int hoveredIndex = -1;
    private int hoveredColumnIndex = -1;
    private int selectedColumnIndex = -1;

    /// <summary>
    /// Set while a header border is dragged. resizingColumnWidth then holds the live width shown in
    /// the header, and it is written to the column only on mouse up.
    /// </summary>
    private int resizingColumnIndex = -1;
    private int resizingColumnWidth;
    private Point resizingMousePos;

    private bool hideBacklightsOnDisable;

    private bool autoDrag;
    private bool columnsResize;

    private SelectionMode selectionMode = SelectionMode.Normal;
    private ToolTip toolTip;
    private bool showGroups;
    private bool showCheckboxes;
    private Color dropHoverIndicator = Color.CornflowerBlue;
    private Padding groupPadding = new Padding(4, 8, 4, 4);
    private bool groupsUseThemes = true;
    private Font groupsFont;

    private Point mouseDownPosition;

    /// <summary>
    /// Nesting counter for BeginUpdate and EndUpdate. While it is above zero, OnItemsChanged
    /// returns at once, which also covers notifications raised during UpdateColumns.
    /// </summary>
    private int updateCount;

    /// <summary>
    /// Non-null only while a drag hovers over a row. OnPaint uses that to replace the selection and
    /// hover marks with the drop indicator.
    /// </summary>
    private BrokenListItem dropHoveredItem;
    private ItemDropPosition dropHoveredPosition;

    public BrokenListView()
    {
      items = new BrokenAbstractAddableCollection<BrokenListItem, BrokenListView>(this);
      columns = new BrokenAbstractAddableCollection<BrokenListColumn, BrokenListView>(this);
      groups = new BrokenAbstractAddableCollection<BrokenListGroup, BrokenListView>(this);
      groupsFont = DefaultFont;
    }

    /// <summary>
    /// Derives selectedItem from selectedIndex and either scrolls the row into view or just
    /// repaints. ItemSelected fires even when the selection is cleared, with a null item in the
    /// arguments.
    /// </summary>
    private void OnSelectionChanged(bool ensureVisible = true)
    {
      if (selectedIndex != -1)
      {
        selectedItem = items[selectedIndex];

        if (ensureVisible)
          EnsureVisible(selectedItem);
        else
          Invalidate();
      }
      else
      {
        selectedItem = null;
        Invalidate();
      }

      var handler = (EventHandler<ItemSelectEventArgs>) Events[OnItemSelect];
      if (handler != null)
        handler(this, new ItemSelectEventArgs(selectedItem));
    }

    /// <summary>
    /// Gives each autosize column an equal share of the width left after the fixed columns, but
    /// never less than its MinWidth. For example, a 490-pixel content width with fixed columns of
    /// 100 and 90 leaves 300, so two autosize columns get 150 each, or 200 each if MinWidth is 200.
    /// The sum of all column widths then becomes the minimum horizontal scroll width.
    /// </summary>
    protected override void UpdateColumns()
    {
      updateCount++;
      var width = ClientSize.Width - Padding.Horizontal;

      var aCount = 0;
      for (var i = 0; i < columns.Count; i++)
      {
        if (columns[i].Autosize)
          aCount++;
        else
          width -= columns[i].Width;
      }

      int result = 0;

      int avgWidth = 0;
      if (aCount > 0)
        avgWidth = width / aCount;

      for (var i = 0; i < columns.Count; i++)
      {
        if (columns[i].Autosize)
          columns[i].Width = (avgWidth > columns[i].MinWidth ? avgWidth : columns[i].MinWidth);

        result += columns[i].Width;
      }

      updateCount--;
      AutoScrollMinSize = new Size(result, AutoScrollMinSize.Height);
    }

    /// <summary>
    /// Linear search by item index. An index of -1, meaning no selection, returns null at once.
    /// </summary>
    private PositionCache GetPositionForItem(int index)
    {
      if (index == -1)
        return null;

      for (int i = 0, ic = positionCache.Count; i < ic; i++)
        if (positionCache[i].ItemIndex == index)
          return positionCache[i];

      return null;
    }

    public BrokenListItem GetItemAt(int x, int y)
    {
      ItemDropPosition position;
      var cacheItem = GetObjectAt(x, y, out position);
      if (cacheItem == null || cacheItem.Item == null)
        return null;

      return cacheItem.Item;
    }

    public BrokenListGroup GetGroupAt(int x, int y)
    {
      ItemDropPosition position;
      var cacheItem = GetObjectAt(x, y, out position);
      if (cacheItem == null || cacheItem.Group == null)
        return null;

      return cacheItem.Group;
    }

    public int GetItemIndexAt(int x, int y)
    {
      ItemDropPosition position;
      var cacheItem = GetObjectAt(x, y, out position);
      if (cacheItem == null || cacheItem.Item == null)
        return -1;

      return cacheItem.ItemIndex;
    }

    /// <summary>
    /// Converts client coordinates to content coordinates by removing the scroll offset, then
    /// returns the first cache entry hit. Because the cache is sorted by Y, that is the topmost
    /// entry at the point.
    /// </summary>
    private PositionCache GetObjectAt(int x, int y, out ItemDropPosition position)
    {
      x -= AutoScrollPosition.X;
      y -= AutoScrollPosition.Y;

      position = ItemDropPosition.ItemItself;

      for (int i = 0, ic = positionCache.Count; i < ic; i++)
      {
        if (positionCache[i].HitTest(x, y, out position))
          return positionCache[i];
      }

      return null;
    }

    /// <summary>
    /// Returns the item row whose top is nearest below y, with y itself excluded and group headers
    /// ignored. For example, with rows at 0, 20 and 40, y 20 gives the row at 40. The Down key uses
    /// it.
    /// </summary>
    private PositionCache GetLowerObject(int y)
    {
      PositionCache result = null;

      int minY = int.MaxValue;
      for (int i = 0, ic = positionCache.Count; i < ic; i++)
      {
        if (positionCache[i].Item == null)
          continue;

        var dy = positionCache[i].Y - y;
        if (dy > 0 && dy < minY)
        {
          result = positionCache[i];
          minY = dy;
        }
      }

      return result;
    }

    /// <summary>
    /// Mirrors GetLowerObject and returns the nearest item row whose top is strictly above y. With
    /// rows at 0, 20 and 40, y 20 gives the row at 0.
    /// </summary>
    private PositionCache GetHigherObject(int y)
    {
      PositionCache result = null;

      int minY = int.MaxValue;
      for (int i = 0, ic = positionCache.Count; i < ic; i++)
      {
        if (positionCache[i].Item == null)
          continue;

        var dy = y - positionCache[i].Y;
        if (dy > 0 && dy < minY)
        {
          result = positionCache[i];
          minY = dy;
        }
      }

      return result;
    }

    /// <summary>
    /// The header is painted in the non-client area, so only negative client y counts as a header
    /// hit. The x value is unscrolled, and then the column widths are added up until the running
    /// total passes x.
    /// </summary>
    private int GetColumnIndex(int x, int y)
    {
      if (columnHeaderStyle != ColumnHeaderStyle.Clickable)
        return -1;

      if (y >= 0)
        return -1;

      x -= AutoScrollPosition.X;

      int width = 0;

      for (int i = 0, ic = columns.Count; i < ic; i++)
      {
        if (x < width + columns[i].Width)
          return i;

        width += columns[i].Width;
      }

      return -1;
    }

    /// <summary>
    /// A hit is within one pixel either side of a column's right border. A matching autosize border
    /// gives no result and the loop goes on, so a later fixed column's border can still match.
    /// </summary>
    private int GetResizingColumnIndex(int x, int y)
    {
      if (!columnsResize || columnHeaderStyle != ColumnHeaderStyle.Clickable)
        return -1;

      if (y >= 0)
        return -1;

      x -= AutoScrollPosition.X;

      int width = 0;

      for (int i = 0, ic = columns.Count; i < ic; i++)
      {
        width += columns[i].Width;

        const int EDGE = 1;
        if (x >= width - EDGE && x <= width + EDGE)
        {
          // Do not allow resize for autosizing columns
          if (!columns[i].Autosize)
            return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Rebuilds the row layout. Only the sender row is measured again, or every row when sender is
    /// null, but every row's Y is reassigned so that rows shift after a height change. In group
    /// mode the rows without a group come first, then each group header followed by its items.
    /// Entries that were not visited are dropped afterwards.
    /// </summary>
    private void RearrangeContent(BrokenListItem sender)
    {
      var contentWidth = ClientSize.Width - Padding.Horizontal;
      var groupWidth = ClientSize.Width - groupPadding.Horizontal;

      UpdateColumns();
      int y = Padding.Top;

      foreach (var item in positionCache)
        item.Active = false;

      using (var g = Graphics.FromHwnd(Handle))
      {
        if (showGroups)
        {
          bool updateAll = sender == null;

          for (int i = 0, il = items.Count; i < il; i++)
          {
            if (items[i].Group != null)
              continue;

            UpdateCacheItem(g, items[i], ref y, contentWidth, updateAll || sender == items[i]);
          }

          for (int i = 0, il = groups.Count; i < il; i++)
          {
            UpdateCacheItem(g, groups[i], ref y, groupWidth, updateAll);

            var groupItems = groups[i].Items;
            for (int j = 0, jl = groupItems.Count; j < jl; j++)
            {
              // Items still listed in a group but no longer attached to a view get no cache entry,
              // so the sweep below removes any entry they had.
              if (groupItems[j].ListView == null) // invalid item
                continue;

              UpdateCacheItem(g, groupItems[j], ref y, contentWidth, updateAll || sender == groupItems[j]);
            }
          }
        }
        else
        {
          bool updateAll = sender == null;

          for (int i = 0, il = items.Count; i < il; i++)
            UpdateCacheItem(g, items[i], ref y, contentWidth, updateAll || sender == items[i]);
        }
      }

      positionCache.RemoveAll(PositionCacheCleanMatch);
      positionCache.Sort(PositionCacheSortComparison);

      // The total height becomes the vertical scroll extent, keeping the horizontal extent that
      // UpdateColumns set.
      AutoScrollMinSize = new Size(AutoScrollMinSize.Width, y + Padding.Bottom);
    }

    private static bool PositionCacheCleanMatch(PositionCache item)
    {
      // A dropped entry is unhooked from its item or group, so the next pass that visits it adds a
      // new one.
      if (!item.Active && item.Item != null && item.Item.PositionCacheTag == item)
        item.Item.PositionCacheTag = null;
      if (!item.Active && item.Group != null && item.Group.PositionCacheTag == item)
        item.Group.PositionCacheTag = null;
      return !item.Active;
    }

    private static int PositionCacheSortComparison(PositionCache a, PositionCache b)
    {
      return a.Y - b.Y;
    }

    /// <summary>
    /// A new entry forces measurement, because its size is unknown. Y and ItemIndex are refreshed
    /// on every pass, because inserts and removals move rows and renumber them even when their
    /// height is unchanged.
    /// </summary>
    private void UpdateCacheItem(Graphics g, BrokenListItem item, ref int y, int width, bool doUpdate)
    {
      var cache = (PositionCache) item.PositionCacheTag;

      if (cache == null)
      {
        cache = new PositionCache(item);
        item.PositionCacheTag = cache;
        positionCache.Add(cache);

        doUpdate = true;
      }

      cache.Y = y;
      cache.Active = true;

      if (doUpdate)
      {
        cache.X = Padding.Left;
        cache.Height = item.MeasureItemHeight(g, width);
        cache.Width = width;
      }

      cache.ItemIndex = item.Index;
      y += cache.Height;
    }

    /// <summary>
    /// Same as the item overload, but measures with MeasureHeight and keeps GroupIndex up to date
    /// instead of ItemIndex.
    /// </summary>
    private void UpdateCacheItem(Graphics g, BrokenListGroup group, ref int y, int width, bool doUpdate)
    {
      var cache = (PositionCache) group.PositionCacheTag;

      if (cache == null)
      {
        cache = new PositionCache(group);
        group.PositionCacheTag = cache;
        positionCache.Add(cache);

        doUpdate = true;
      }

      cache.Y = y;
      cache.Active = true;

      if (doUpdate)
      {
        cache.X = Padding.Left;
        cache.Height = group.MeasureHeight(g);
        cache.Width = width;
      }

      cache.GroupIndex = group.Index;
      y += cache.Height;
    }

    #region IBrokenAbstractOwner

    /// <summary>
    /// Called when the owned collections change and by EndUpdate and ShowGroups. A column autosize
    /// change skips relayout. The sender is passed through, so only that item is measured again.
    /// </summary>
    void IBrokenAbstractOwner.OnItemsChanged(ItemChangeAction action, object sender)
    {
      if (updateCount > 0)
        return;

      if (action != ItemChangeAction.ColumnAutosizeChanged)
        RearrangeContent(sender as BrokenListItem);

      // Inserts and removals renumber the items, so a selected item still in the list keeps the
      // selection under its new index.
      if (selectedItem != null && items.Contains(selectedItem))
        selectedIndex = selectedItem.Index;

      // When the selected item itself was removed, the index is kept and so falls on the next
      // item. It moves back only past the end. For example, removing the last of five items at
      // index 4 leaves 4 items, so the index becomes 3. An empty list clears the selection.
      if (action == ItemChangeAction.ItemRemoved && !items.Contains(selectedItem))
      {
        if (selectedIndex >= items.Count)
        {
          if (selectedIndex > 0 && items.Count > 0)
            selectedIndex--;
          else
            selectedIndex = -1;
        }

        OnSelectionChanged();
      }

      Invalidate();
    }

    #endregion

    #region IBrokenAbstractCreator

    BrokenListItem IBrokenAbstractCreator<BrokenListItem>.CreateItem(string text)
    {
      return new BrokenListItem(text);
    }

    BrokenListColumn IBrokenAbstractCreator<BrokenListColumn>.CreateItem(string text)
    {
      return new BrokenListColumn(text);
    }

    BrokenListGroup IBrokenAbstractCreator<BrokenListGroup>.CreateItem(string text)
    {
      return new BrokenListGroup(text);
    }

    #endregion

    /// <summary>
    /// Calls nest. Each must be matched by EndUpdate, or change notifications stay suppressed.
    /// </summary>
    public void BeginUpdate()
    {
      updateCount++;
    }

    /// <summary>
    /// Only the outermost EndUpdate relays out, with a null sender, so every row is measured again
    /// once.
    /// </summary>
    public void EndUpdate()
    {
      updateCount--;
      if (updateCount == 0)
        ((IBrokenAbstractOwner) this).OnItemsChanged(ItemChangeAction.ItemChanged, null);
    }

    /// <summary>
    /// Does nothing if the item has no cache entry yet. Scrolls so the row's top lines up with the
    /// viewport top when the row is above it, or so its bottom lines up with the viewport bottom
    /// when below. For example, a row at Y 300, 20 high, in a 200-pixel viewport scrolls to 120.
    /// The horizontal scroll is set to 0 either way.
    /// </summary>
    public void EnsureVisible(BrokenListItem item)
    {
      PositionCache position = null;
      for (int i = 0, ic = positionCache.Count; i < ic; i++)
      {
        if (positionCache[i].Item == item)
        {
          position = positionCache[i];
          break;
        }
      }

      if (position == null)
        return;

      int clientY = ClientSize.Height - Padding.Vertical;

      if ((AutoScrollPosition.Y + position.Y) < 0)
        AutoScrollPosition = new Point(0, position.Y);

      if ((AutoScrollPosition.Y + position.Y + position.Height) > clientY)
        AutoScrollPosition = new Point(0, position.Y - clientY + position.Height);

      Invalidate();
    }

    #region Properties
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Items list.")]
    public BrokenAbstractAddableCollection<BrokenListItem, BrokenListView> Items
    {
      get { return items; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Columns list.")]
    public BrokenAbstractAddableCollection<BrokenListColumn, BrokenListView> Columns
    {
      get { return columns; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Groups list.")]
    public BrokenAbstractAddableCollection<BrokenListGroup, BrokenListView> Groups
    {
      get { return groups; }
    }

    [DefaultValue(false)]
    [Description("Whether to hide backlights when control is disabled.")]
    public bool HideBacklightsOnDisable
    {
      get { return hideBacklightsOnDisable; }
      set { hideBacklightsOnDisable = value; }
    }

    [DefaultValue(SelectionMode.Normal)]
    [Description("Selection behavior.")]
    public SelectionMode SelectMode
    {
      get { return selectionMode; }
      set { selectionMode = value; }
    }

    [Browsable(false)]
    [ReadOnly(true)]
    public int SelectedIndex
    {
      get { return selectedIndex; }
      // There is no range check here. The value is used directly as an index into Items by
      // OnSelectionChanged, and the event fires only when the value differs.
      set
      {
        if (selectedIndex != value)
        {
          selectedIndex = value;
          OnSelectionChanged();
        }
      }
    }

    [Browsable(false)]
    [ReadOnly(true)]
    public BrokenListItem SelectedItem
    {
      get
      {
        if (selectedIndex == -1)
          return null;
        else
          return items[selectedIndex];
      }
      // Null clears the selection. Otherwise the new index comes from Items.IndexOf, and nothing
      // happens when it equals the current index.
      set
      {
        int newSelectedIndex = -1;
        if (value != null)
          newSelectedIndex = items.IndexOf(value);

        if (newSelectedIndex != selectedIndex)
        {
          selectedIndex = newSelectedIndex;
          OnSelectionChanged();
        }
      }
    }

    [DefaultValue(false)]
    [Description("Enables or disables items tooltips.")]
    public bool ShowToolTip
    {
      // The tooltip object's existence is the setting itself. It is created on enable with a 500
      // ms initial delay and disposed on disable.
      get { return toolTip != null; }
      set
      {
        if (value == (toolTip != null))
          return;

        if (value)
        {
          toolTip = new ToolTip();
          toolTip.InitialDelay = 500;
        }
        else
        {
          toolTip.Dispose();
          toolTip = null;
        }
      }
    }

    [DefaultValue(typeof (Padding), "4, 8, 4, 4")]
    public Padding GroupPadding
    {
      get { return groupPadding; }
      set { groupPadding = value; }
    }

    [DefaultValue(false)]
    [Description("Whether to show group headers.")]
    public bool ShowGroups
    {
      get { return showGroups; }
      // Unlike the other setters, this one forces a full relayout, because group mode changes the
      // row order and adds header rows.
      set
      {
        showGroups = value;
        ((IBrokenAbstractOwner) this).OnItemsChanged(ItemChangeAction.ItemChanged, null);
      }
    }

    [Description("Enables or disables manual columns resize.")]
    [DefaultValue(false)]
    public bool ColumnsResize
    {
      get { return columnsResize; }
      set { columnsResize = value; }
    }

    [DefaultValue(false)]
    [Description("Enables automatic drag-and-drop items.")]
    public bool AutoDrag
    {
      get { return autoDrag; }
      set { autoDrag = value; }
    }

    [Description("Color of drop hover indication.")]
    public Color DropHoverIndicatorColor
    {
      get { return dropHoverIndicator; }
      set { dropHoverIndicator = value; }
    }

    [DefaultValue(false)]
    [Description("Enables checkboxes for items.")]
    public bool ShowCheckboxes
    {
      get { return showCheckboxes; }
      set { showCheckboxes = value; }
    }

    [DefaultValue(true)]
    [Description("Enables themes in group headers.")]
    public bool GroupsUseThemes
    {
      get { return groupsUseThemes; }
      set { groupsUseThemes = value; }
    }

    public Font GroupsFont
    {
      get { return groupsFont; }
      set { groupsFont = value; }
    }

    #endregion

    public event EventHandler<ItemSelectEventArgs> ItemSelected
    {
      add { Events.AddHandler(OnItemSelect, value); }
      remove { Events.RemoveHandler(OnItemSelect, value); }
    }

    public event EventHandler<ItemSelectEventArgs> CheckedChanged
    {
      add { Events.AddHandler(OnCheckedChanged, value); }
      remove { Events.RemoveHandler(OnCheckedChanged, value); }
    }

    public event EventHandler<ColumnClickEventArgs> ColumnClick
    {
      add { Events.AddHandler(OnColumnClick, value); }
      remove { Events.RemoveHandler(OnColumnClick, value); }
    }

    public event EventHandler<ItemDragEventArgs> ItemDragStart
    {
      add { Events.AddHandler(OnItemDragStart, value); }
      remove { Events.RemoveHandler(OnItemDragStart, value); }
    }

    public event EventHandler<ItemDragEventArgs> ItemDragOver
    {
      add { Events.AddHandler(OnItemDragOver, value); }
      remove { Events.RemoveHandler(OnItemDragOver, value); }
    }

    public event EventHandler<ItemDragEventArgs> ItemDragDrop
    {
      add { Events.AddHandler(OnItemDragDrop, value); }
      remove { Events.RemoveHandler(OnItemDragDrop, value); }
    }

    /// <summary>
    /// Always raises ItemDragOver on entry, so a handler can set the first drop effect, which is
    /// copied back to the drag arguments.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs e)
    {
      var point = PointToClient(new Point(e.X, e.Y));

      ItemDropPosition position;
      var cacheItem = GetObjectAt(point.X, point.Y, out position);
      var item = cacheItem == null ? null : cacheItem.Item;

      if (item != dropHoveredItem || position != dropHoveredPosition)
      {
        dropHoveredItem = item;
        dropHoveredPosition = position;
        Invalidate();
      }

      var handler = (EventHandler<ItemDragEventArgs>) Events[OnItemDragOver];
      if (handler != null)
      {
        var args = new ItemDragEventArgs(e, item, position);
        handler(this, args);
        e.Effect = args.Effect;
      }

      base.OnDragEnter(e);
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      // While the pointer is within 24 pixels of the top or bottom edge, each drag-over event
      // scrolls by 24 pixels in that direction.
      var point = PointToClient(new Point(e.X, e.Y));
      if (point.Y < 24)
        AutoScrollPosition = new Point(0, -AutoScrollPosition.Y - 24);
      else if (point.Y > ClientSize.Height - 24)
        AutoScrollPosition = new Point(0, -AutoScrollPosition.Y + 24);

      ItemDropPosition position;
      var cacheItem = GetObjectAt(point.X, point.Y, out position);
      var item = cacheItem == null ? null : cacheItem.Item;

      // The target and the ItemDragOver event are updated only when the hovered row or the zone
      // within it changes, not on every pointer move.
      if (item != dropHoveredItem || position != dropHoveredPosition)
      {
        dropHoveredItem = item;
        dropHoveredPosition = position;
        Invalidate();

        var handler = (EventHandler<ItemDragEventArgs>) Events[OnItemDragOver];
        if (handler != null)
        {
          var args = new ItemDragEventArgs(e, item, position);
          handler(this, args);
          e.Effect = args.Effect;
        }
      }

      base.OnDragOver(e);
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      var point = PointToClient(new Point(e.X, e.Y));

      ItemDropPosition position;
      var cacheItem = GetObjectAt(point.X, point.Y, out position);
      var item = cacheItem == null ? null : cacheItem.Item;

      // The handler receives the row and zone under the drop point, or a null item over empty
      // space. Clearing dropHoveredItem afterwards brings back the selection and hover marks.
      var handler = (EventHandler<ItemDragEventArgs>) Events[OnItemDragDrop];
      if (handler != null)
      {
        var args = new ItemDragEventArgs(e, item, position);
        handler(this, args);
      }

      dropHoveredItem = null;
      Invalidate();

      base.OnDragDrop(e);
    }

    /// <summary>
    /// Rows are drawn as wide as all columns together, not the cached width, which is kept only when
    /// there are no columns. Rows fully outside the client are skipped. Selection and hover marks
    /// are hidden while a drag is hovering, so only the drop indicator shows.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      int width = 0;
      for (int i = 0, ic = columns.Count; i < ic; i++)
        width += columns[i].Width;

      int clientY = ClientSize.Height - Padding.Vertical;

      Rectangle dropIndicatorRect = Rectangle.Empty;

      for (int i = 0, ic = positionCache.Count; i < ic; i++)
      {
        PositionCache item = positionCache[i];
        if (item.Item != null)
        {
          var itemRectangle = item.ToRectangle(AutoScrollPosition.X, AutoScrollPosition.Y);
          // They can have different width; with no columns the row keeps its cached width
          if (columns.Count > 0)
            itemRectangle.Width = width;

          // skip invisible
          if (itemRectangle.Bottom < 0 || itemRectangle.Y > clientY)
            continue;

          // Selection and hover are compared by index, because the cache stores the item's index
          // from the last layout.
          ListItemRenderFlags flags = 0;
          if (dropHoveredItem == null)
          {
            if (selectedIndex == item.ItemIndex)
              flags |= ListItemRenderFlags.Selected;

            if (Enabled && hoveredIndex == item.ItemIndex)
              flags |= ListItemRenderFlags.Hovered;
          }

          if (dropHoveredItem == item.Item)
            dropIndicatorRect = itemRectangle;

          item.Item.DrawItem(e.Graphics, itemRectangle, flags);
        }
        else if (item.Group != null)
        {
          var groupRectangle = positionCache[i].ToRectangle(AutoScrollPosition.X, AutoScrollPosition.Y);
          // They can have different width
          if (columns.Count > 0)
            groupRectangle.Width = width;
          item.Group.DrawGroupHeader(e.Graphics, groupRectangle);
        }
      }

      // Before and After draw a 2-pixel bar straddling the row's top or bottom edge. ItemItself
      // outlines the whole row.
      if (dropHoveredItem != null)
      {
        switch (dropHoveredPosition)
        {
            // Item itself
          case ItemDropPosition.ItemItself:
            using (Pen p = new Pen(dropHoverIndicator))
              e.Graphics.DrawRectangle(p, dropIndicatorRect);
            break;

            // Before item
          case ItemDropPosition.Before:
            using (var b = new SolidBrush(dropHoverIndicator))
              e.Graphics.FillRectangle(b, dropIndicatorRect.X, dropIndicatorRect.Y - 1, dropIndicatorRect.Width, 2);
            break;

            // After item
          case ItemDropPosition.After:
            using (var b = new SolidBrush(dropHoverIndicator))
              e.Graphics.FillRectangle(b, dropIndicatorRect.X, dropIndicatorRect.Bottom - 1, dropIndicatorRect.Width, 2);
            break;
        }
      }

      // The placeholder text is drawn only when no rows or group headers are laid out at all.
      if (positionCache.Count == 0 && !string.IsNullOrWhiteSpace(emptyListText))
      {
        using (var format = new StringFormat() {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center})
          e.Graphics.DrawString(emptyListText, Font, SystemBrushes.GrayText, ClientRectangle, format);
      }
    }

    /// <summary>
    /// Draws the column headers shifted by the horizontal scroll offset. During a resize, the
    /// dragged column uses the live width, so the header previews the change before the column
    /// itself is updated.
    /// </summary>
    protected override void OnNonClientPaint(Graphics g)
    {
      if (columnHeaderStyle == ColumnHeaderStyle.None)
        return;

      int headerHeight = HeaderHeight;

      // Clearing background
      using (var brush = new SolidBrush(BackColor))
        g.FillRectangle(brush, 0, 0, Width, headerHeight + 1);

      int x = AutoScrollPosition.X;

      for (int i = 0, ic = columns.Count; i < ic; i++)
      {
        var column = columns[i];

        int columnWidth = column.Width;
        if (i == resizingColumnIndex)
          columnWidth = resizingColumnWidth;

        var columnRectangle = new Rectangle(x, 0, columnWidth, headerHeight + 1);

        x += columnWidth;

        ListItemRenderFlags flags = 0;

        if (i == hoveredColumnIndex)
          flags |= ListItemRenderFlags.Hovered;

        if (i == selectedColumnIndex)
          flags |= ListItemRenderFlags.Selected;

        column.DrawColumnHeader(g, columnRectangle, flags);
      }
    }

    protected override void OnDragLeave(EventArgs e)
    {
      base.OnDragLeave(e);

      if (dropHoveredItem != null)
      {
        dropHoveredItem = null;
        Invalidate();
      }
    }

    /// <summary>
    /// A left press on a resizable border starts a resize and returns early, skipping selection,
    /// the base handler and Focus. A press on a header cell marks it pressed until mouse up and
    /// raises ColumnClick.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      bool left = (e.Button & MouseButtons.Left) != 0;
      bool right = (e.Button & MouseButtons.Right) != 0;

      if (left)
      {
        mouseDownPosition = e.Location;

        if ((resizingColumnIndex = GetResizingColumnIndex(e.X, e.Y)) != -1)
        {
          resizingMousePos = e.Location;
          resizingColumnWidth = columns[resizingColumnIndex].Width;
          return;
        }

        if ((selectedColumnIndex = GetColumnIndex(e.X, e.Y)) != -1)
        {
          nonClientHandler.Invalidate();

          var handler = (EventHandler<ColumnClickEventArgs>) Events[OnColumnClick];
          if (handler != null)
            handler(this, new ColumnClickEventArgs(selectedColumnIndex));
        }
      }

      // Click can be both right or left
      if (left || (right && ContextMenuStrip != null))
      {
        // A press within the checkbox strip, whose width is the checkbox width plus the left
        // padding, toggles the row's check and raises CheckedChanged instead of changing the
        // selection.
        if (showCheckboxes && e.X < checkboxSize.Width + Padding.Left)
        {
          int itemIndex = GetItemIndexAt(e.X, e.Y);
          if (itemIndex != -1)
          {
            var item = items[itemIndex];

            item.IsChecked = !item.IsChecked;
            var handler = (EventHandler<ItemSelectEventArgs>) Events[OnCheckedChanged];
            if (handler != null)
              handler(this, new ItemSelectEventArgs(item));
          }
        }
        else if (selectionMode != SelectionMode.Disabled)
        {
          // A click on empty space gives index -1 and clears the selection, except in
          // AlwaysSelected mode. Passing false repaints without scrolling the clicked row.
          int index = GetItemIndexAt(e.X, e.Y);
          if (selectedIndex != index)
          {
            // Item is selected, but index is -1, so deselecting!
            if (selectionMode != SelectionMode.AlwaysSelected || index != -1)
            {
              selectedIndex = index;
              OnSelectionChanged(false);
            }
          }
        }
      }

      // Prepare for drag-and-drop
      if (autoDrag && left)
        mouseDownPosition = e.Location;

      base.OnMouseDown(e);
      Focus();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      // Display invalidation
      if (hoveredColumnIndex != -1)
      {
        hoveredColumnIndex = -1;
        nonClientHandler.Invalidate();
      }

      if (hoveredIndex != -1)
      {
        hoveredIndex = -1;
        Invalidate();
      }

      // ToolTip
      if (toolTip != null)
        toolTip.SetToolTip(this, null);

      base.OnMouseLeave(e);
    }

    /// <summary>
    /// While a resize is in progress, only the pointer's horizontal movement is added to the live
    /// width, and the hover and drag logic is skipped.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // Resizing
      if (resizingColumnIndex != -1)
      {
        resizingColumnWidth += e.X - resizingMousePos.X;
        resizingMousePos = e.Location;
        nonClientHandler.Invalidate();
        return;
      }

      // Columns hovering
      if (selectedColumnIndex == -1 && selectionMode != SelectionMode.Disabled)
      {
        var resizingIndex = GetResizingColumnIndex(e.X, e.Y);
        Cursor = resizingIndex == -1 ? DefaultCursor : Cursors.VSplit;

        int oldH = hoveredColumnIndex;
        hoveredColumnIndex = GetColumnIndex(e.X, e.Y);
        if (hoveredColumnIndex != oldH)
          nonClientHandler.Invalidate();

        // Items hovering
        int oldI = hoveredIndex;
        hoveredIndex = GetItemIndexAt(e.X, e.Y);
        if (hoveredIndex != oldI)
        {
          // ToolTip processing
          if (toolTip != null)
          {
            toolTip.SetToolTip(this, null);
            if (hoveredIndex != -1)
              toolTip.SetToolTip(this, items[hoveredIndex].ToolTipText);
          }

          Invalidate();
        }
      }

      // drag-and-drop
      ItemDropPosition position;
      var cacheItem = GetObjectAt(e.X, e.Y, out position);
      var item = cacheItem == null ? null : cacheItem.Item;

      // A drag starts once a held left button has moved more than the system drag size from the
      // press point in either direction. DoDragDrop runs only if the ItemDragStart handler left an
      // effect other than None.
      if (autoDrag && e.Button == MouseButtons.Left && item != null)
      {
        if (Math.Abs(e.Location.X - mouseDownPosition.X) > SystemInformation.DragSize.Width ||
            Math.Abs(e.Location.Y - mouseDownPosition.Y) > SystemInformation.DragSize.Height)
        {
          // Start dragging
          var args = new ItemDragEventArgs(item);
          var handler = (EventHandler<ItemDragEventArgs>) Events[OnItemDragStart];
          if (handler != null)
            handler(this, args);

          if (args.Effect != DragDropEffects.None)
            DoDragDrop(item, args.Effect);
        }
      }

      base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      bool invalidate = false;

      // A resize is committed here by writing the live width to the column, and the pressed header
      // cell is released.
      if (resizingColumnIndex != -1)
      {
        columns[resizingColumnIndex].Width = resizingColumnWidth;

        resizingColumnIndex = -1;
        Cursor = DefaultCursor;
        invalidate = true;
      }

      if (selectedColumnIndex != -1)
      {
        selectedColumnIndex = -1;
        invalidate = true;
      }

      if (invalidate)
        nonClientHandler.Invalidate();

      base.OnMouseUp(e);
    }

    /// <summary>
    /// Keys are matched exactly, so a key pressed with a modifier falls through to the base class.
    /// The handled keys return true even when nothing changes, so they are consumed.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (selectionMode != SelectionMode.Disabled)
      {
        var position = GetPositionForItem(selectedIndex);

        switch (keyData)
        {
          case Keys.Up:
            // With no selection, Up starts from the bottom of the content, so the last row is
            // selected.
            int itemHigherY = position == null ? AutoScrollMinSize.Height : position.Y;
            position = GetHigherObject(itemHigherY);
            if (position != null)
              SelectedIndex = position.ItemIndex;

            return true;

          case Keys.Down:
            // With no selection, Down starts just above y 0, so a first row at y 0 is selected.
            int itemLowerY = position == null ? -1 : position.Y;
            position = GetLowerObject(itemLowerY);
            if (position != null)
              SelectedIndex = position.ItemIndex;

            return true;

          case Keys.Home:
            // Home and End pick by collection index. In group mode that order can differ from the
            // order shown on screen.
            if (items.Count > 0)
              SelectedIndex = 0;
            return true;

          case Keys.End:
            if (items.Count > 0)
              SelectedIndex = items.Count - 1;
            return true;

          case Keys.Space:
            // Toggles the check on the selected item and raises CheckedChanged whether or not
            // ShowCheckboxes is set.
            if (selectedIndex != -1)
            {
              var item = SelectedItem;

              item.IsChecked = !item.IsChecked;
              var handler = (EventHandler<ItemSelectEventArgs>) Events[OnCheckedChanged];
              if (handler != null)
                handler(this, new ItemSelectEventArgs(item));
            }

            return true;
        }
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// The tooltip is disposed whether or not disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Clearing tooltip
      if (toolTip != null)
        toolTip.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// Hides any tooltip that is showing, so it does not stay on screen after focus moves
    /// elsewhere.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      // Clearing tooltip
      if (toolTip != null)
        toolTip.SetToolTip(this, null);

      base.OnLostFocus(e);
    }
  }
}
