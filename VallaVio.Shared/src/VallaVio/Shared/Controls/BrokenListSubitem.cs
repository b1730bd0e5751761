/*
 * Holds one cell of text and a highlight index for a list item, and tells the owning item through
 * IBrokenAbstractOwner when either changes. It caches its measured text height per column width.
 * The owner must be set before MeasureHeight runs, because it reads the owner's list-view font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VallaVio.Shared.Controls
{
  public class BrokenListSubitem: IBrokenAbstractItem<BrokenListItem>
  {
    #region Constructors
    public BrokenListSubitem(string text)
    {
      this.text = text;
    }
    
    public BrokenListSubitem()
    {
    }
    #endregion
    
    #region Implementation of IBrokenAbstractItem<BrokenListItem>
    /// <summary>
    /// Until an owner is set, changes notify nobody.
    /// </summary>
    BrokenListItem IBrokenAbstractItem<BrokenListItem>.Owner
    {
      set { ownerItem = value; }
    }
    
    int IBrokenAbstractItem<BrokenListItem>.ItemIndex
    {
      get { return itemIndex; }
      set { itemIndex = value; }
    }
    
    void IBrokenAbstractItem<BrokenListItem>.OnRemove()
    {
    }
    #endregion
    
    #region Properties
    public int HighlightIndex
    {
      get { return highlightIndex; }
      set
      {
        // Only a repaint is requested here, and the cached height is kept.
        highlightIndex = value;
        if (ownerItem != null)
          ((IBrokenAbstractOwner)ownerItem).OnItemsChanged(ItemChangeAction.Repaint, null);
      }
    }
    
    internal virtual int MeasureHeight(Graphics g, BrokenListColumn column)
    {
      // Remeasures when the column width changes (for example 100 to 120) or after a text change
      // reset the cache.
      if (lastWidth != column.Width || lastHeight == -1)
      {
        lastWidth = column.Width;
        if (column.Multiline)
          lastHeight = TextRenderer.MeasureText(g, text, ownerItem.ListView.Font, new Size(column.Width - column.TextPadding.Horizontal, int.MaxValue), column.GetFormatFlags()).Height;
        else
          lastHeight = BrokenControlHelper.PixelHeight(ownerItem.ListView.Font);
      }
      
      // The cache holds bare text height, so both paddings are added on each call.
      return lastHeight + column.TextPadding.Vertical + ownerItem.ListView.TextPadding.Vertical;
    }
    
    public string Text
    {
      get { return text; }
      set
      {
        // Equal text returns early, without a cache reset or notification.
        if (text == value)
          return;
          
        text = value;
        lastHeight = -1;
        
        if (ownerItem != null)
          ((IBrokenAbstractOwner)ownerItem).OnItemsChanged(ItemChangeAction.ItemChanged, null);
      }
    }
    #endregion
    
    #region Object override
    public override string ToString()
    {
      return "Subitem: " + text;
    }
    #endregion
    
    string text;
    BrokenListItem ownerItem;
    int itemIndex;
    int highlightIndex = -1;
    
    /// <summary>
    /// -1 marks not yet measured.
    /// </summary>
    int lastWidth = -1;
    int lastHeight = -1;
  }
}
