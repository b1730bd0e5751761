using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace VallaVio.Shared.WinApi
{
  /// <summary>
  /// Visual-style drawing calls that also work where visual styles are off or not supported.
  /// </summary>
  public static class VisualStyleRendererSafe
  {
    /// <summary>
    /// Draws the parent's background behind the control; without visual styles it fills the area
    /// with the first parent's colour that is not transparent.
    /// </summary>
    public static void DrawParentBackground(Graphics g, Rectangle bounds, Control childControl)
    {
      if (VisualStyleRenderer.IsSupported && VisualStyleRenderer.IsElementDefined(VisualStyleElement.Button.PushButton.Normal))
      {
        new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal).DrawParentBackground(g, bounds, childControl);
        return;
      }

      Color color = SystemColors.Control;
      for (Control parent = childControl.Parent; parent != null; parent = parent.Parent)
        if (parent.BackColor != Color.Transparent)
        {
          color = parent.BackColor;
          break;
        }

      using (Brush brush = new SolidBrush(color))
        g.FillRectangle(brush, bounds);
    }
  }
}
