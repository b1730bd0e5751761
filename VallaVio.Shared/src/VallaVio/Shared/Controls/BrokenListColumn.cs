using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VallaVio.Shared.Controls
{
  /// <summary>
  /// Represents a column in the BrokenListView control.
  /// </summary>
  public class BrokenListColumn: IBrokenAbstractItem<BrokenListView>
  {
    private bool autosize;
    private bool multiline;
    private bool characterWrap;

    private BrokenListView owner;
    private string headerText;
    private int itemIndex;

    private int width = 100;
    private bool rendererPadding = true;
    private int minWidth = 100;
    private ItemTextAlignment textAlignment = ItemTextAlignment.HorizontalLeft | ItemTextAlignment.VerticalTop;
    private ItemTextAlignment headerAlignment = ItemTextAlignment.HorizontalLeft | ItemTextAlignment.VerticalTop;
    private int highlightIndex = -1;
    private Padding textPadding = new Padding(1);

    public BrokenListColumn() {}

    public BrokenListColumn(string headerText)
    {
      this.headerText = headerText;
    }

    /// <summary>
    /// Columns that are not attached to an owner accept changes silently. The owner picks up their
    /// values when it reads them later.
    /// </summary>
    private void OwnerItemsChanged(ItemChangeAction action)
    {
      if (owner != null)
        ((IBrokenAbstractOwner)owner).OnItemsChanged(action, this);
    }

    int IBrokenAbstractItem<BrokenListView>.ItemIndex
    {
      get { return itemIndex; }
      set { itemIndex = value; }
    }

    void IBrokenAbstractItem<BrokenListView>.OnRemove() {}

    /// <summary>
    /// Gets or sets the width of the column. Calculated automatically if Autosize is true.
    /// </summary>
    [DefaultValue(100)]
    public int Width
    {
      get { return width; }
      set
      {
        // While Autosize is on, the owner computes the width, so writing it does not start another
        // layout.
        width = value;
        if (!autosize)
          OwnerItemsChanged(ItemChangeAction.ItemChanged);
      }
    }

    /// <summary>
    /// Gets or sets the minimum width the column. Used only when autosize is enabled.
    /// </summary>
    [DefaultValue(100)]
    public int MinWidth
    {
      get { return minWidth; }
      // Changing this raises no notification, so a new value only takes effect on the owner's next
      // layout.
      set { minWidth = value; }
    }

    /// <summary>
    /// If true, column width will be calculated based on control's width.
    /// </summary>
    [Description("If true, column width will be calculated based on control's width")]
    [DefaultValue(false)]
    public bool Autosize
    {
      get { return autosize; }
      set
      {
        autosize = value;
        // Turning autosize on or off changes how every column is laid out, so a full item change
        // is reported.
        OwnerItemsChanged(ItemChangeAction.ItemChanged);
      }
    }
    /// <summary>
    /// Enables or disables multiline text in column.
    /// </summary>
    [Description("Enables or disables multiline text in column")]
    [DefaultValue(false)]
    public bool Multiline
    {
      get { return multiline; }
      set
      {
        multiline = value;
        OwnerItemsChanged(ItemChangeAction.ItemChanged);
      }
    }

    /// <summary>
    /// Use TextBoxControl hack to allow to wrap long spaceless line between chars.
    /// </summary>
    [Description("Use TextBoxControl hack to allow to wrap long spaceless line between chars.")]
    [DefaultValue(false)]
    public bool CharacterWrap
    {
      get { return characterWrap; }
      // CharacterWrap and RendererPadding feed into GetFormatFlags but raise no notification, so
      // they apply only at the next redraw.
      set { characterWrap = value; }
    }

    /// <summary>
    /// Enables default GDI padding.
    /// </summary>
    [DefaultValue(true)]
    [Description("Enables default GDI padding.")]
    public bool RendererPadding
    {
      get { return rendererPadding; }
      set { rendererPadding = value; }
    }

    /// <summary>
    /// Index of item to highlight (only for string[]) items
    /// </summary>
    [DefaultValue(-1)]
    public int HighlightIndex
    {
      get { return highlightIndex; }
      set
      {
        // The value -1 means nothing is highlighted. Only a repaint is requested, because the
        // layout does not change.
        highlightIndex = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    /// <summary>
    /// Column header text.
    /// </summary>
    public string HeaderText
    {
      get { return headerText; }
      set
      {
        headerText = value;
        // Header text and text alignment affect only how the column is drawn, not its size, so a
        // repaint is enough.
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    public ItemTextAlignment TextAlignment
    {
      get { return textAlignment; }
      set
      {
        textAlignment = value;
        OwnerItemsChanged(ItemChangeAction.Repaint);
      }
    }

    public ItemTextAlignment HeaderAlignment
    {
      get { return headerAlignment; }
      set
      {
        // HeaderAlignment raises no notification, so it takes effect at the next header draw.
        headerAlignment = value;
      }
    }

    [DefaultValue(typeof(Padding), "1, 1, 1, 1")]
    public Padding TextPadding
    {
      get { return textPadding; }
      set
      {
        textPadding = value;
        OwnerItemsChanged(ItemChangeAction.ItemChanged);
      }
    }

    [Browsable(false)]
    [ReadOnly(true)]
    public BrokenListView Owner
    {
      set { owner = value; }
    }

    public TextFormatFlags GetFormatFlags()
    {
      // The header flags below always pass multiline and character wrap as false, so header text
      // stays on one line.
      return BrokenControlHelper.GetFormatFlags(textAlignment, multiline, false, characterWrap, rendererPadding);
    }

    public override string ToString()
    {
      return "Column: " + headerText;
    }

    public void DrawColumnHeader(Graphics g, Rectangle bounds, ListItemRenderFlags flags)
    {
      BrokenControlHelper.DrawColumnHeader(g, headerText, bounds, flags, owner,
        BrokenControlHelper.GetFormatFlags(headerAlignment, false, false, false, rendererPadding));
    }
  }
}
