namespace VallaVio.Shared.Controls {
  using System;
  using System.Collections.ObjectModel;
  using System.Drawing;
  using System.Windows.Forms;
  using WinApi;

  /// <summary>
  /// Base control for any scrollable lists.
  /// </summary>
  public class BrokenScrollableControl: ScrollableControl, BrokenControlHelper.IItemOwnerControl {
    /// <summary>
    /// Text colours for item types (highlights) and background colours for item types (backlights).
    /// </summary>
    protected Collection<ListHighlight> highlights;
    protected Collection<ListHighlight> backlights;

    /// <summary>
    /// Image list for list items icons.
    /// </summary>
    protected ImageList imageList;

    /// <summary>
    /// Image list for list items state icons.
    /// </summary>
    protected ImageList stateImageList;

    /// <summary>
    /// Background color of the control when it disabled.
    /// </summary>
    protected Color disabledColor;

    /// <summary>
    /// Padding to be added when drawing items icons.
    /// </summary>
    protected Padding iconPadding;

    /// <summary>
    /// Padding to be added when drawing checkboxes. Used only when control should draw checkboxes.
    /// </summary>
    protected Padding checkboxPadding;

    /// <summary>
    /// Padding added to all item's cell text.
    /// </summary>
    protected Padding textPadding;

    /// <summary>
    /// Padding added to column header.
    /// </summary>
    protected Padding headerPadding = new Padding(2, 4, 2, 4);

    /// <summary>
    /// Draw border around control.
    /// </summary>
    private bool drawBorder = true;

    /// <summary>
    /// Checkbox size. Used if list was created with checkbox.
    /// </summary>
    protected Size checkboxSize = new Size(16, 16);

    /// <summary>
    /// Text to show, when the listview shows no elements.
    /// </summary>
    protected string emptyListText = "";

    /// <summary>
    /// Column header style.
    /// </summary>
    protected ColumnHeaderStyle columnHeaderStyle = ColumnHeaderStyle.Clickable;

    /// <summary>
    /// Built with a top offset of HeaderHeight, so column headers are drawn in the non-client area
    /// through OnNonClientPaint.
    /// </summary>
    protected NonClientHandler nonClientHandler;

    protected Font headerFont;

    public BrokenScrollableControl() {
      highlights = new Collection<ListHighlight>();
      backlights = new Collection<ListHighlight>();

      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.DoubleBuffer, true);
      SetStyle(ControlStyles.Selectable, true);
      SetStyle(ControlStyles.ContainerControl, false);

      BackColor = SystemColors.Window;

      // HeaderFont starts as the same object as Font. The Font setter checks that identity to keep
      // the two linked.
      headerFont = Font;
      nonClientHandler = new NonClientHandler(0, HeaderHeight, 0, 0, this);
      nonClientHandler.OnNonClientPaint += OnNonClientPaint;
    }

    /// <summary>
    /// Call whenever an input to HeaderHeight changes, so the non-client offset and repaint follow
    /// the new height.
    /// </summary>
    protected void OnHeaderChanged() {
      nonClientHandler.UserOffsets = new NonClientHandler.Offsets(0, HeaderHeight, 0, 0);
      nonClientHandler.Invalidate();
    }

    /// <summary>
    /// Example: a header font height of 15 plus padding of 4 and 4 gives 23. It is 0 when the style
    /// is None.
    /// </summary>
    protected int HeaderHeight {
      get {
        if (columnHeaderStyle == ColumnHeaderStyle.None)
          return 0;

        return headerFont.Height + headerPadding.Vertical;
      }
    }

    /// <summary>
    /// Override to paint the header area. The base draws nothing.
    /// </summary>
    protected virtual void OnNonClientPaint(Graphics g) {
    }

    /// <summary>
    /// Updates columns positions and sizes. Must be called on each column header/columns size change.
    /// </summary>
    protected virtual void UpdateColumns() {
      // The base has no columns to lay out.
      return;
    }

    #region Properties

    /// <summary>
    /// List of highlights: text colors for different types of items.
    /// </summary>
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
    [System.ComponentModel.Description("List of highlights: text colors for different types of items.")]
    public Collection<ListHighlight> Highlights {
      get { return highlights; }
    }

    /// <summary>
    /// List of backlights: background colors for different types of items.
    /// </summary>
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
    [System.ComponentModel.Description("List of backlights background colors for different types of items.")]
    public Collection<ListHighlight> Backlights {
      get { return backlights; }
    }

    /// <summary>
    /// Item's icons.
    /// </summary>
    [System.ComponentModel.Description("Items icons image list.")]
    [System.ComponentModel.DefaultValue(null)]
    public ImageList ImageList {
      get { return imageList; }
      set { imageList = value; }
    }

    /// <summary>
    /// Item's state icons.
    /// </summary>
    [System.ComponentModel.Description("Items state icons image list.")]
    [System.ComponentModel.DefaultValue(null)]
    public ImageList StateImageList {
      get { return stateImageList; }
      set { stateImageList = value; }
    }

    /// <summary>
    /// Background color of the control when it is disabled.
    /// </summary>
    [System.ComponentModel.Description("Background color of the control when it is disabled.")]
    public Color DisabledColor {
      get { return disabledColor; }
      set { disabledColor = value; }
    }

    /// <summary>
    /// While disabled this returns DisabledColor. The setter stores only the enabled colour.
    /// </summary>
    public override Color BackColor {
      get { if (!Enabled) return disabledColor; else return base.BackColor; }
      set { base.BackColor = value; }
    }

    /// <summary>
    /// Whether to draw border around the control.
    /// </summary>
    [System.ComponentModel.Description("Whether to draw border")]
    [System.ComponentModel.DefaultValue(true)]
    public bool DrawBorder {
      get { return drawBorder; }
      // WS_BORDER is applied through CreateParams, which UpdateStyles applies again to an existing
      // window handle.
      set {
        drawBorder = value;
        UpdateStyles();
        Invalidate();
      }
    }

    [System.ComponentModel.Description("Text to show when the list is empty.")]
    public string EmptyListText {
      get { return emptyListText; }
      set { emptyListText = value; }
    }

    #region Header

    [System.ComponentModel.Description("Padding for column header text.")]
    [System.ComponentModel.DefaultValue(typeof(Padding), "2, 4, 2, 4")]
    public Padding HeaderPadding {
      get { return headerPadding; }
      set {
        headerPadding = value;

        OnHeaderChanged();
      }
    }

    #endregion Header

    #region Padding

    [System.ComponentModel.DefaultValue(typeof(Padding), "0, 0, 0, 0")]
    [System.ComponentModel.Description("Padding to be added when drawing items icons.")]
    public Padding IconPadding {
      get { return iconPadding; }
      set {
        iconPadding = value;
      }
    }

    [System.ComponentModel.DefaultValue(typeof(Padding), "0, 0, 0, 0")]
    [System.ComponentModel.Description("Padding to be added when drawing checkboxes, if any.")]
    public Padding CheckboxPadding {
      get { return checkboxPadding; }
      set {
        checkboxPadding = value;
      }
    }

    [System.ComponentModel.DefaultValue(typeof(Padding), "0, 0, 0, 0")]
    [System.ComponentModel.Description("Padding applied to all cells.")]
    public Padding TextPadding {
      get { return textPadding; }
      set {
        textPadding = value;
      }
    }


    #endregion Padding

    #region Sizes

    [System.ComponentModel.Description("Size of the checkbox (if ShowCheckboxes is enabled).")]
    [System.ComponentModel.DefaultValue(typeof(Size), "16, 16")]
    public Size CheckboxSize {
      get { return checkboxSize; }
      set {
        checkboxSize = value;
      }
    }

    #endregion Sizes

    #region Fonts

    [System.ComponentModel.Description("Font for column headers.")]
    public Font HeaderFont {
      get { return headerFont; }
      set {
        headerFont = value;

        OnHeaderChanged();
      }
    }

    /// <summary>
    /// A header font that still matches the old base font follows the new font. A separately
    /// assigned header font is kept. The check must run before base.Font changes.
    /// </summary>
    public override Font Font {
      get { return base.Font; }
      set {
        if (headerFont == base.Font)
          HeaderFont = value;

        base.Font = value;
      }
    }

    #endregion Fonts

    [System.ComponentModel.Description("Column headers style")]
    [System.ComponentModel.DefaultValue(ColumnHeaderStyle.Clickable)]
    public ColumnHeaderStyle ColumnHeaderStyle {
      get { return columnHeaderStyle; }
      set {
        columnHeaderStyle = value;

        OnHeaderChanged();
        UpdateColumns();
      }
    }

    #endregion Properties

    #region Events

    protected override CreateParams CreateParams {
      get {
        CreateParams baseParams = base.CreateParams;
        if (drawBorder)
          baseParams.Style |= 0x00800000; // WS_BORDER

        return baseParams;
      }
    }

    /// <summary>
    /// Horizontal scrolling moves the headers, so the non-client area is repainted. This is skipped
    /// when no header is shown.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs e) {
      if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll && columnHeaderStyle != ColumnHeaderStyle.None)
        nonClientHandler.Invalidate();

      base.OnScroll(e);
    }

    /// <summary>
    /// Derived classes must implement IBrokenAbstractOwner, or these casts throw
    /// InvalidCastException. The owner argument passed is null.
    /// </summary>
    protected override void OnFontChanged(EventArgs e) {
      base.OnFontChanged(e);

      ((IBrokenAbstractOwner)this).OnItemsChanged(ItemChangeAction.ItemChanged, null);
    }

    protected override void OnParentFontChanged(EventArgs e) {
      base.OnParentFontChanged(e);

      ((IBrokenAbstractOwner)this).OnItemsChanged(ItemChangeAction.ItemChanged, null);
    }

    /// <summary>
    /// Layout is refreshed and the header area repainted before the base raises Resize.
    /// </summary>
    protected override void OnResize(EventArgs e) {
      ((IBrokenAbstractOwner)this).OnItemsChanged(ItemChangeAction.ItemChanged, null);
      nonClientHandler.Invalidate();

      base.OnResize(e);
    }

    /// <summary>
    /// When PreWndProc returns true the message is fully handled and the base never sees it.
    /// Otherwise the handler also gets it after base processing.
    /// </summary>
    protected override void WndProc(ref Message m) {
      if (nonClientHandler.PreWndProc(ref m))
        return;

      base.WndProc(ref m);
      nonClientHandler.PostWndProc(ref m);
    }

    #endregion Events

    #region IItemOwnerControl

    bool BrokenControlHelper.IItemOwnerControl.Enabled {
      get { return Enabled; }
    }

    #endregion IItemOwnerControl
  }
}
