/*
 * A single row of a custom owner-drawn list view: it holds the row's text, subitems, check state
 * and image, highlight and backlight indices, measures its own height and paints itself. Property
 * setters report each change to the owning view through OnItemsChanged, so the view can repaint or
 * re-lay out. The view and group collections attach the item through the explicit interface
 * members, which set the owner, group and index fields. The owner must be attached before
 * Selected, EnsureVisible, MeasureItemHeight or DrawItem are used, because these read it without a
 * null check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;

namespace VallaVio.Shared.Controls
{
  /// <summary>
  /// Acts as an item of both a BrokenListView and a BrokenListGroup, as owner of its subitem
  /// collection, and as the factory that builds subitems from strings.
  /// </summary>
  public class BrokenListItem : IBrokenAbstractOwner, IBrokenAbstractItem<BrokenListView>, IBrokenAbstractItem<BrokenListGroup>, IBrokenAbstractCreator<BrokenListSubitem>
  {
    /// <summary>
    /// Set only through the explicit IBrokenAbstractItem interface setters, never by public code.
    /// </summary>
    BrokenListView owner;
    BrokenListGroup group;

    BrokenAbstractAddableCollection<BrokenListSubitem, BrokenListItem> subitems;
    string text;
    string toolTipText;
    /// <summary>
    /// Positions assigned by the view and group collections; Index exposes itemIndex.
    /// </summary>
    int itemIndex, groupIndex;
    bool isChecked;
    Padding textPadding, iconPadding;

    /// <summary>
    /// Opaque slot for the view's layout data; cleared when the item is removed from the view.
    /// </summary>
    internal object PositionCacheTag;

    /// <summary>
    /// The four renderers are static and created together on the first call where visual styles are
    /// supported, so checking rendererSelected alone is enough to know whether all four exist.
    /// </summary>
    private static bool CanUseThemesRenderer()
    {
      if (!VisualStyleRenderer.IsSupported)
        return false;

      if (rendererSelected == null)
      {
        rendererHovered = new VisualStyleRenderer("Explorer::ListView", 1, 2);
        rendererSelected = new VisualStyleRenderer("Explorer::ListView", 1, 3);
        rendererSelectedHovered = new VisualStyleRenderer("Explorer::ListView", 1, 6);
        rendererDisabled = new VisualStyleRenderer("Explorer::ListView", 1, 5);
      }

      return true;
    }

    protected static VisualStyleRenderer rendererSelected;
    protected static VisualStyleRenderer rendererHovered;
    protected static VisualStyleRenderer rendererSelectedHovered;
    protected static VisualStyleRenderer rendererDisabled;

    public BrokenListItem()
    {
      subitems = new BrokenAbstractAddableCollection<BrokenListSubitem, BrokenListItem>(this);
    }

    public BrokenListItem(string text): this()
    {
      this.text = text;
    }

    /// <summary>
    /// -1 means no backlight; any other value indexes owner.Backlights and sets the unselected
    /// background colour.
    /// </summary>
    int backlightIndex = -1;
    [DefaultValue(-1)]
    public int BacklightIndex
    {
      get { return backlightIndex; }
      set
      {
        backlightIndex = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    /// <summary>
    /// -1 means none; any other value indexes owner.Highlights and overrides the colour of the
    /// first cell's text.
    /// </summary>
    int highlightIndex = -1;
    [DefaultValue(-1)]
    public int HighlightIndex
    {
      get { return highlightIndex; }
      set
      {
        highlightIndex = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    int imageIndex = -1;
    [DefaultValue(-1)]
    [RelatedImageList("ListView.ImageList")]
    [TypeConverter(typeof(ImageIndexConverter))]
    [Editor("System.Windows.Forms.Design.ImageIndexEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    [RefreshProperties(RefreshProperties.Repaint)]
    public int ImageIndex
    {
      get
      {
        return imageIndex;
      }
      set
      {
        imageIndex = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    int stateImageIndex = -1;
    [DefaultValue(-1)]
    [RelatedImageList("ListView.StateImageList")]
    [TypeConverter(typeof(ImageIndexConverter))]
    [Editor("System.Windows.Forms.Design.ImageIndexEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    [RefreshProperties(RefreshProperties.Repaint)]
    public int StateImageIndex
    {
      get { return stateImageIndex; }
      set
      {
        stateImageIndex = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    [DefaultValue(false)]
    public bool IsChecked
    {
      get { return isChecked; }
      set
      {
        isChecked = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    /// <summary>
    /// Setting false clears the view's selection only when this item is the selected one, so
    /// deselecting an unselected item leaves another item's selection alone.
    /// </summary>
    [Browsable(false), ReadOnly(true)]
    public bool Selected
    {
      get { return owner.SelectedItem == this; }
      set
      {
        if (value)
          owner.SelectedItem = this;
        else if (owner.SelectedItem == this)
          owner.SelectedItem = null;
      }
    }


    /// <summary>
    /// Cache for UpdateTextSize: -1 in lastTextHeight forces a new measurement, and lastColumnWidth
    /// is the wrap width last measured.
    /// </summary>
    int lastColumnWidth = -1;
    int lastTextHeight = -1;

    /// <summary>
    /// With no columns the height is one line of the font, measured once. With columns the text
    /// wraps to the first column's content width. For example, with a width of 200, a 16-pixel
    /// checkbox with padding 4, and total text paddings of 6, the wrap width is 174. The text is
    /// measured again only when that width changes or the cache was reset.
    /// </summary>
    private void UpdateTextSize(Graphics g)
    {
      if (owner.Columns.Count == 0)
      {
        if (lastTextHeight != -1)
          return;

        lastTextHeight = BrokenControlHelper.PixelHeight(owner.Font);
      }
      else
      {
        BrokenListColumn column = owner.Columns[0];

        int width = column.Width;
        if (owner.ShowCheckboxes)
          width -= owner.CheckboxSize.Width + owner.CheckboxPadding.Horizontal;

        if (owner.ImageList != null)
          width -= owner.ImageList.ImageSize.Width + owner.IconPadding.Horizontal + IconPadding.Horizontal;

        width -= column.TextPadding.Horizontal + TextPadding.Horizontal + owner.TextPadding.Horizontal;

        if (width == lastColumnWidth && lastTextHeight != -1)
          return;

        // Passing int.MaxValue as the height leaves only the width to limit the measurement, so
        // the result covers every wrapped line the column's format flags produce.
        lastTextHeight = TextRenderer.MeasureText(g, text, owner.Font, new Size(width, int.MaxValue), column.GetFormatFlags()).Height;
        lastColumnWidth = width;
      }
    }

    /// <summary>
    /// Returns the tallest of three things: the first cell's text plus its vertical paddings, each
    /// subitem's height in its column, and the icon plus its paddings. Subitems with no matching
    /// column are ignored. For example, text 15 + paddings 4 = 19, a subitem of 24 and an icon of
    /// 20 give 24.
    /// </summary>
    internal virtual int MeasureItemHeight(Graphics g, int width)
    {
      UpdateTextSize(g);
      int result = lastTextHeight;
      if (owner.Columns.Count > 0)
      {
        result += owner.Columns[0].TextPadding.Vertical + owner.TextPadding.Vertical + textPadding.Vertical;

        for (int i = 0; i < owner.Columns.Count - 1 && i < subitems.Count; i++)
        {
          BrokenListColumn column = owner.Columns[i + 1];
          int h = subitems[i].MeasureHeight(g, column);
          if (h > result)
            result = h;
        }
      }

      // The icon counts only when an image is actually assigned, not merely when the view has an
      // image list.
      if (owner.ImageList != null && imageIndex != -1)
      {
        int h = owner.ImageList.ImageSize.Height + owner.IconPadding.Vertical + iconPadding.Vertical;
        if (h > result)
          result = h;
      }

      return result;
    }

    /// <summary>
    /// A disabled view always uses the disabled renderer. Otherwise the hovered renderer is picked
    /// first, then replaced by the selected one, and both flags together choose the
    /// selected-hovered renderer. When no renderer is picked, nothing is drawn and the text colour
    /// falls back to ControlText.
    /// </summary>
    protected void DrawThemeSelection(Graphics g, Rectangle bounds, ListItemRenderFlags flags, out Color foreColor)
    {
      // One pixel narrower than the given bounds.
      Rectangle realBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height);

      VisualStyleRenderer renderer = null;

      if (!owner.Enabled)
        renderer = rendererDisabled;
      else
      {
        if ((flags & ListItemRenderFlags.Hovered) != 0)
          renderer = rendererHovered;

        if ((flags & ListItemRenderFlags.Selected) != 0)
          renderer = rendererSelected;

        if ((flags & (ListItemRenderFlags.Selected | ListItemRenderFlags.Hovered)) == (ListItemRenderFlags.Selected | ListItemRenderFlags.Hovered))
          renderer = rendererSelectedHovered;
      }

      if ((renderer != null) && VisualStyleRenderer.IsSupported)
      {
        renderer.DrawBackground(g, realBounds);
        foreColor = renderer.GetColor(ColorProperty.TextColor);
      }
      else
        foreColor = SystemColors.ControlText;
    }

    /// <summary>
    /// Selected takes priority over hovered. Hover alone fills with the highlight colour at alpha
    /// 127 out of 255, roughly half transparent.
    /// </summary>
    protected void DrawSimpleSelection(Graphics g, Rectangle bounds, ListItemRenderFlags flags, out Color foreColor)
    {
      Color fillColor = owner.BackColor;
      foreColor = owner.Enabled ? owner.ForeColor : SystemColors.GrayText;

      if ((flags & ListItemRenderFlags.Hovered) != 0)
      {
        fillColor = Color.FromArgb(127, SystemColors.Highlight);
        foreColor = SystemColors.HighlightText;
      }

      if ((flags & ListItemRenderFlags.Selected) != 0)
      {
        fillColor = SystemColors.Highlight;
        foreColor = SystemColors.HighlightText;
      }

      using (Brush brush = new SolidBrush(fillColor))
        g.FillRectangle(brush, bounds);
    }

    /// <summary>
    /// Colour priority, from lowest to highest: the foreColor passed in, then the column's
    /// highlight, then the cell's own highlight. This holds even when the row is selected.
    /// </summary>
    private void DrawCell(Graphics g, Rectangle bounds, Color foreColor, BrokenListColumn column, string text, int highlightIndex)
    {
      if (column.HighlightIndex != -1)
        foreColor = owner.Highlights[column.HighlightIndex].Color;

      if (highlightIndex != -1)
        foreColor = owner.Highlights[highlightIndex].Color;

      TextFormatFlags flags = column.GetFormatFlags();
      TextRenderer.DrawText(g, text, owner.Font, bounds, foreColor, flags);
    }

    /// <summary>
    /// The backlight or disabled fill is used only when no render flags are set. Hovered or
    /// selected rows paint their own background through the themed or simple selection path.
    /// </summary>
    public virtual void DrawItem(Graphics g, Rectangle bounds, ListItemRenderFlags flags)
    {
      Color fillColor = owner.BackColor;
      if (backlightIndex != -1)
        fillColor = owner.Backlights[backlightIndex].Color;

      if (!owner.Enabled && owner.HideBacklightsOnDisable)
        fillColor = owner.DisabledColor;

      Color foreColor;

      if (flags == 0)
      {
        using (Brush brush = new SolidBrush(fillColor))
          g.FillRectangle(brush, bounds);

        foreColor = owner.Enabled ? owner.ForeColor : SystemColors.GrayText;
      }
      else if (CanUseThemesRenderer())
        DrawThemeSelection(g, bounds, flags, out foreColor);
      else
        DrawSimpleSelection(g, bounds, flags, out foreColor);

      // DrawCheckbox and DrawIcon take x by ref and move it past what they draw, so the text
      // starts after them.
      int x = bounds.X;

      if (owner.Columns.Count == 0)
      {
        if (owner.ShowCheckboxes)
          BrokenControlHelper.DrawCheckbox(g, ref x, bounds.Y, bounds.Height, Padding.Empty, flags, owner, isChecked, false);

        if (owner.ImageList != null)
          BrokenControlHelper.DrawIcon(g, ref x, bounds.Y, owner, Padding.Empty, imageIndex, stateImageIndex);

        if (highlightIndex != -1)
          foreColor = owner.Highlights[highlightIndex].Color;

        TextRenderer.DrawText(g, text, owner.Font, new Rectangle(x, bounds.Y, bounds.Width, bounds.Height),
          foreColor, TextFormatFlags.WordEllipsis);
      }
      else
      {
        BrokenListColumn column = owner.Columns[0];

        if (owner.ShowCheckboxes)
          BrokenControlHelper.DrawCheckbox(g, ref x, bounds.Y, bounds.Height, column.TextPadding, flags, owner, isChecked, false);

        if (owner.ImageList != null)
          BrokenControlHelper.DrawIcon(g, ref x, bounds.Y, owner, column.TextPadding, imageIndex, stateImageIndex);

        // The first cell spans from the current x to the right edge of column 0, less padding. For
        // example, with bounds.X 0, a column width of 200, x 40 after the checkbox and icon, and a
        // horizontal padding of 4, the cell is 156 wide.
        DrawCell(g, new Rectangle(x + column.TextPadding.Left, bounds.Y + column.TextPadding.Top,
          bounds.X + column.Width - x - column.TextPadding.Horizontal, bounds.Height),
          foreColor, column, text, highlightIndex);

        // Jumps to the column boundary whatever the checkbox and icon took, so subitems stay
        // aligned with the column layout.
        x = bounds.X + column.Width;

        // Subitem i is drawn in column i+1. Extra subitems or extra columns are skipped, just as
        // in MeasureItemHeight.
        for (int i = 0; i < owner.Columns.Count - 1 && i < subitems.Count; i++)
        {
          column = owner.Columns[i + 1];
          DrawCell(g, new Rectangle(x + column.TextPadding.Left, bounds.Y + column.TextPadding.Top,
            column.Width - column.TextPadding.Horizontal, bounds.Height),
            foreColor, column, subitems[i].Text, subitems[i].HighlightIndex);

          x += column.Width;
        }
      }
    }

    /// <summary>
    /// Does nothing while the item is not attached to a view.
    /// </summary>
    private void OwnerItemsChanged(ItemChangeAction action)
    {
      if (owner != null)
        ((IBrokenAbstractOwner) owner).OnItemsChanged(action, this);
    }

    /// <summary>
    /// Changes reported by the subitem collection go on to the view with this item as sender, so
    /// the view sees the row that changed rather than the subitem.
    /// </summary>
    void IBrokenAbstractOwner.OnItemsChanged(ItemChangeAction action, object sender)
    {
      if (owner != null)
        ((IBrokenAbstractOwner) owner).OnItemsChanged(action, this);
    }

    BrokenListView IBrokenAbstractItem<BrokenListView>.Owner
    {
      set { owner = value; }
    }

    int IBrokenAbstractItem<BrokenListView>.ItemIndex
    {
      get { return itemIndex; }
      set { itemIndex = value; }
    }

    /// <summary>
    /// Drops the view's layout data so it is not reused if the item is added again.
    /// </summary>
    void IBrokenAbstractItem<BrokenListView>.OnRemove()
    {
      PositionCacheTag = null;
    }

    BrokenListGroup IBrokenAbstractItem<BrokenListGroup>.Owner
    {
      set { group = value; }
    }

    int IBrokenAbstractItem<BrokenListGroup>.ItemIndex
    {
      get { return groupIndex; }
      set { groupIndex = value; }
    }

    void IBrokenAbstractItem<BrokenListGroup>.OnRemove()
    {
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public BrokenAbstractAddableCollection<BrokenListSubitem, BrokenListItem> Subitems
    {
      get { return subitems; }
    }

    BrokenListSubitem IBrokenAbstractCreator<BrokenListSubitem>.CreateItem(string text)
    {
      return new BrokenListSubitem(text);
    }

    /// <summary>
    /// Equal values return early without notification. A new value resets the cached height, so the
    /// next measurement wraps the new text, and raises ItemChanged rather than Repaint.
    /// </summary>
    public string Text
    {
      get { return text; }
      set
      {
        if (text == value)
          return;

        text = value;
        lastTextHeight = -1;
        OwnerItemsChanged(ItemChangeAction.ItemChanged);
      }
    }

    [TypeConverter(typeof(StringConverter))]
    public object Tag { get; set; }

    /// <summary>
    /// Returns null when Tag is null or not of type T.
    /// </summary>
    public T GetTag<T>() where T: class
    {
      return Tag as T;
    }

    public void EnsureVisible()
    {
      owner.EnsureVisible(this);
    }

    [Browsable(false)]
    public BrokenListView ListView
    {
      get { return owner; }
    }

    /// <summary>
    /// Takes the item out of the old group's Items before storing the new group and adding the item
    /// to its Items.
    /// </summary>
    [Browsable(false)]
    public BrokenListGroup Group
    {
      get { return group; }
      set
      {
        if (group != null)
          group.Items.Remove(this);

        group = value;

        if (group != null)
          group.Items.Add(this);
      }
    }

    public string ToolTipText
    {
      get { return toolTipText; }
      set { toolTipText = value; }
    }

    [Browsable(false)]
    public int Index
    {
      get { return itemIndex; }
    }

    public Padding TextPadding
    {
      get { return textPadding; }
      set { textPadding = value; }
    }

    public Padding IconPadding
    {
      get { return iconPadding; }
      set { iconPadding = value; }
    }

    /// <summary>
    /// Prefixes the item text so the item can be told apart in debug displays.
    /// </summary>
    public override string ToString()
    {
      return "Item: " + text;
    }
  }
}
