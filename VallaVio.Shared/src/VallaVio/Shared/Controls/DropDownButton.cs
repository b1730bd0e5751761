/*
 * Button that, when DropDownMenu is set, opens that menu below itself on click instead of raising
 * Click, and paints a themed arrow at its right edge. Text alignment is fixed at MiddleLeft.
 */
namespace VallaVio.Shared.Controls {
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Windows.Forms.VisualStyles;

  public class DropDownButton : Button {
    public DropDownButton() {
      base.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    }

    static VisualStyleRenderer arrowRenderer;

    static DropDownButton() {
      try {
        // If the theme part cannot be built, arrowRenderer stays null; OnPaint then skips the
        // arrow while the menu still opens.
        arrowRenderer = new VisualStyleRenderer("Toolbar", 4, 0);
      }
      catch {
      }
    }

    protected override void OnClick(EventArgs e) {
      if (DropDownMenu == null) {
        base.OnClick(e);
        return;
      }

      // The menu opens at the button's bottom-left corner; base.OnClick is not called, so Click
      // handlers do not run.
      DropDownMenu.Show(this, new Point(0, Height));
    }

    [System.ComponentModel.DefaultValue(System.Drawing.ContentAlignment.MiddleLeft)]
    public override System.Drawing.ContentAlignment TextAlign {
      get { return base.TextAlign; }
      // The setter drops the value, so TextAlign keeps the MiddleLeft set in the constructor.
      set { }
    }

    [System.ComponentModel.DefaultValue(null)]
    public ContextMenuStrip DropDownMenu { get; set; }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);

      if (DropDownMenu == null || arrowRenderer == null)
        return;

      Size arrowSize = arrowRenderer.GetPartSize(e.Graphics, ThemeSizeType.True);
      // The arrow area is a strip as wide as the part's height, full client height, against the
      // right edge.
      arrowRenderer.DrawBackground(e.Graphics, new Rectangle(ClientSize.Width - arrowSize.Height, 0, arrowSize.Height, ClientSize.Height));
    }
  }
}
