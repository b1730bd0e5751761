/*
 * Owner-drawn control that paints an optional logo, then its Text and the Url string on two lines
 * to the right of it, inside a border that changes color with pointer state. The mouse overrides
 * set two flags and the focus overrides only repaint. Every property setter stores its value and
 * invalidates, so all drawing happens in OnPaint from current field values. Sizes scale with the
 * screen DPI, measured against 96.
 */
namespace VallaVio.Shared.Controls {
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  public class AboutLink: Control {
    /// <summary>
    /// isHot follows mouse enter/leave and isPressed follows mouse down/up; OnPaint reads both to
    /// choose the border color.
    /// </summary>
    bool isHot;
    bool isPressed;
    Color hotBorderColor = Color.Blue;
    Color pressedBorderColor = Color.Violet;
    Color linkColor = Color.Blue;
    Color textColor = Color.Black;
    float borderThickness = 2f;
    Font linkFont;
    int imageSize = 16;

    string url = "https://vendor.example";
    Image logo;

    public AboutLink() {
      SetStyle(ControlStyles.Selectable, true);
      SetStyle(ControlStyles.UserMouse, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.DoubleBuffer, true);
      // With Opaque set the background is not erased for us, which is why OnPaint fills
      // ClientRectangle with BackColor before drawing anything else.
      SetStyle(ControlStyles.Opaque, true);

      Padding = new Padding(4);

      // linkFont takes the Font in effect at construction; later Font changes do not reach it
      // unless LinkFont is set.
      linkFont = Font;
    }

    public Color HotBorderColor {
      get { return hotBorderColor; }
      set {
        hotBorderColor = value;
        Invalidate();
      }
    }

    public Color PressedBorderColor {
      get { return pressedBorderColor; }
      set {
        pressedBorderColor = value;
        Invalidate();
      }
    }

    public Color LinkColor {
      get { return linkColor; }
      set {
        linkColor = value;
        Invalidate();
      }
    }

    public Color TextColor {
      get { return textColor; }
      set {
        textColor = value;
        Invalidate();
      }
    }

    public float BorderThickness {
      get { return borderThickness; }
      set {
        borderThickness = value;
        Invalidate();
      }
    }

    public Font LinkFont {
      get { return linkFont; }
      set {
        linkFont = value;
        Invalidate();
      }
    }

    [System.ComponentModel.DefaultValue("https://vendor.example")]
    public string Url {
      get { return url; }
      set {
        url = value;
        Invalidate();
      }
    }

    public int ImageSize {
      get { return imageSize; }
      set {
        imageSize = value;
        Invalidate();
      }
    }

    public Image Logo {
      get { return logo; }
      set {
        logo = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Each mouse and focus handler calls Invalidate after updating state so OnPaint redraws the
    /// border or focus rectangle at once.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) {
      isPressed = true;
      base.OnMouseDown(e);
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      isPressed = false;
      base.OnMouseUp(e);
      Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e) {
      isHot = true;
      base.OnMouseEnter(e);
      Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e) {
      isHot = false;
      base.OnMouseLeave(e);
      Invalidate();
    }

    protected override void OnGotFocus(EventArgs e) {
      base.OnGotFocus(e);
      Invalidate();
    }

    protected override void OnLostFocus(EventArgs e) {
      base.OnLostFocus(e);
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);

      using (Brush b = new SolidBrush(BackColor))
        e.Graphics.FillRectangle(b, ClientRectangle);

      // Precedence is design mode over pressed over hot. When idle the border is drawn in
      // BackColor, so it blends into the fill.
      Color borderColor = BackColor;
      if (isHot)
        borderColor = hotBorderColor;
      if (isPressed)
        borderColor = pressedBorderColor;
      if (DesignMode)
        borderColor = Color.LightGreen;

      using (Pen p = new Pen(borderColor, borderThickness))
        e.Graphics.DrawRectangle(p, ClientRectangle);

      // At 144 DPI dpiKoef is 1.5, so the default imageSize of 16 gives a 24-pixel logo.
      float dpiKoef = e.Graphics.DpiX / 96f;
      int size = (int)(imageSize * dpiKoef);
      if (logo != null)
        e.Graphics.DrawImage(logo, Padding.Left, Padding.Top, size, size);

      // Text starts after the left padding, the logo slot and a scaled 2-pixel gap; at 144 DPI
      // with Padding 4 this is 4 + 24 + 3 = 31. The slot is reserved even when logo is null.
      int offset = Padding.Left + size + (int)(2 * dpiKoef);
      // Moves both text lines up by 2 pixels at 96 DPI, or by 3 at 144 DPI.
      int underlineShift = (int)(-2 * dpiKoef);

      TextRenderer.DrawText(
        e.Graphics,
        Text,
        Font, new Rectangle(
          offset,
          Padding.Top + underlineShift,
          ClientSize.Width - Padding.Right - offset,
          ClientSize.Height - Padding.Vertical
        ),
        textColor,
        TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

      // The URL line starts one FontHeight below the Text line, a height taken from the control's
      // Font and not from linkFont.
      TextRenderer.DrawText(
        e.Graphics,
        url,
        linkFont, new Rectangle(
          offset,
          Padding.Top + FontHeight + underlineShift,
          ClientSize.Width - Padding.Right - offset,
          ClientSize.Height - Padding.Vertical
        ),
        linkColor,
        TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

      // The focus rectangle is inset by one pixel so it sits inside the border.
      if (Focused)
        ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -1, -1));
    }
  }
}
