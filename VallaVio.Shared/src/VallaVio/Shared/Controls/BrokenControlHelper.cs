/*
 * Static drawing helpers for owner-drawn lists that expose their metrics through
 * IItemOwnerControl: checkbox, icon, column header and watermark, plus a text-flag builder and a
 * font height extension. Theme renderers are built lazily by the first CanUseThemesRenderer call
 * and cached in static fields. If building them throws, a flag turns themed drawing off for the
 * rest of the process, and the helpers fall back to ControlPaint and SystemColors. DrawIcon and
 * DrawCheckbox take x by ref and move it past what they drew plus padding, so a caller lays out a
 * row by calling them in turn.
 */
namespace VallaVio.Shared.Controls {
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;
  using System.Windows.Forms.VisualStyles;

  public static class BrokenControlHelper {
    /// <summary>
    /// Images, fonts and paddings that the helpers read from the control that owns the items.
    /// </summary>
    public interface IItemOwnerControl {
      bool Enabled { get; }
      ImageList ImageList { get; }
      ImageList StateImageList { get; }
      Font Font { get; }

      Padding IconPadding { get; }
      Size CheckboxSize { get; }
      Padding CheckboxPadding { get; }
      Padding HeaderPadding { get; }
    }

    /// <summary>
    /// These renderers are only assigned once CanUseThemesRenderer has returned true, and
    /// DrawCheckbox and DrawColumnHeader call it before using any of them.
    /// </summary>
    static VisualStyleRenderer rendererCheckboxIdle;
    static VisualStyleRenderer rendererCheckboxIdleDisabled;
    static VisualStyleRenderer rendererCheckboxIdleHover;
    static VisualStyleRenderer rendererCheckboxChecked;
    static VisualStyleRenderer rendererCheckboxCheckedDisabled;
    static VisualStyleRenderer rendererCheckboxCheckedHover;
    static VisualStyleRenderer rendererCheckboxMixed;
    static VisualStyleRenderer rendererCheckboxMixedDisabled;
    static VisualStyleRenderer rendererCheckboxMixedHover;

    static VisualStyleRenderer rendererColumnIdle;
    static VisualStyleRenderer rendererColumnSelected;
    static VisualStyleRenderer rendererColumnHovered;
    static VisualStyleRenderer rendererColumnDisabled;

    /// <summary>
    /// Nothing here resets the flag, so after one failure themed drawing stays off for the process.
    /// </summary>
    static bool hasThemesFailed; // if we has fail trying to use themes, than this flag should be set to true

    public static bool CanUseThemesRenderer() {
      if (!VisualStyleRenderer.IsSupported)
        return false;

      if (hasThemesFailed)
        return false;

      // rendererCheckboxIdle marks whether the thirteen renderers were built. If a later
      // constructor throws, hasThemesFailed stops any further use.
      if (rendererCheckboxIdle == null) {
        try {
          rendererCheckboxIdle = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.UncheckedNormal);
          rendererCheckboxIdleDisabled = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.UncheckedDisabled);
          rendererCheckboxIdleHover = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.UncheckedHot);
          rendererCheckboxChecked = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.CheckedNormal);
          rendererCheckboxCheckedDisabled = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.CheckedDisabled);
          rendererCheckboxCheckedHover = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.CheckedHot);
          rendererCheckboxMixed = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.MixedNormal);
          rendererCheckboxMixedDisabled = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.MixedDisabled);
          rendererCheckboxMixedHover = new VisualStyleRenderer("Button", 3, (int)CheckBoxState.MixedHot);

          rendererColumnIdle = new VisualStyleRenderer("Explorer::Header", 1, 1);
          rendererColumnHovered = new VisualStyleRenderer("Explorer::Header", 1, 2);
          rendererColumnSelected = new VisualStyleRenderer("Explorer::Header", 1, 3);
          rendererColumnDisabled = new VisualStyleRenderer("Explorer::Header", 1, 5);
        }
        catch {
          hasThemesFailed = true;
          return false;
        }
      }

      return true;
    }

    public static void DrawIcon(Graphics g, ref int x, int y, IItemOwnerControl owner, Padding extraPadding, int imageIndex, int stateImageIndex = -1) {
      // Padding addition is per side, so the owner's icon padding and the caller's extra padding
      // add up.
      Padding iconPadding = owner.IconPadding + extraPadding;

      Point iconLocation = new Point(x + iconPadding.Left, y + iconPadding.Top);

      // An imageIndex of -1 skips the icon, but x still advances by the ImageList width below, so
      // ImageList must be non-null and columns stay aligned.
      if (imageIndex != -1)
        owner.ImageList.Draw(g, iconLocation.X, iconLocation.Y, imageIndex);

      // The state image is drawn at the same point, on top of the main icon.
      if ((owner.StateImageList != null) && (stateImageIndex != -1))
        owner.StateImageList.Draw(g, iconLocation.X, iconLocation.Y, stateImageIndex);

      // With 16-pixel images and 2 pixels of padding on each side, x moves by 20.
      x += owner.ImageList.ImageSize.Width + iconPadding.Horizontal;
    }

    public static void DrawCheckbox(Graphics g, ref int x, int y, int itemHeight, Padding extraPadding, ListItemRenderFlags flags, IItemOwnerControl owner, bool isChecked, bool isMixed) {
      Padding checkboxPadding = owner.CheckboxPadding + extraPadding;

      // Hover and press both select the hot look.
      bool isPressedOrHot = (flags & (ListItemRenderFlags.Hovered | ListItemRenderFlags.Pressed)) != 0;

      // The height left after vertical padding caps the checkbox height below.
      itemHeight -= checkboxPadding.Vertical;

      // Disabled beats hot and hot beats normal; within each, mixed beats checked.
      if (CanUseThemesRenderer()) {
        VisualStyleRenderer renderer = isMixed ? rendererCheckboxMixed : (isChecked ? rendererCheckboxChecked : rendererCheckboxIdle);

        if (isPressedOrHot)
          renderer = isMixed ? rendererCheckboxMixedHover : (isChecked ? rendererCheckboxCheckedHover : rendererCheckboxIdleHover);

        if (!owner.Enabled)
          renderer = isMixed ? rendererCheckboxMixedDisabled : (isChecked ? rendererCheckboxCheckedDisabled : rendererCheckboxIdleDisabled);

        Size checkboxSize = renderer.GetPartSize(g, ThemeSizeType.True);

        // A 13-pixel part in a row with 10 pixels left is clipped to 10.
        int height = checkboxSize.Height > itemHeight ? itemHeight : checkboxSize.Height;

        // Centers the part inside owner.CheckboxSize: 16 wide with a 13-wide part gives an offset
        // of (16 - 13) / 2 = 1 before the left padding.
        Point checkboxLocation = new Point(x + (owner.CheckboxSize.Width - checkboxSize.Width) / 2 + checkboxPadding.Left, y + (owner.CheckboxSize.Height - height) / 2 + checkboxPadding.Top);

        // The background rectangle starts one pixel up and left and uses the owner's CheckboxSize
        // width, not the part width.
        renderer.DrawBackground(g, new Rectangle(checkboxLocation.X - 1, checkboxLocation.Y - 1, owner.CheckboxSize.Width, height));
      }
      else {
        // The fallback centers by MenuCheckSize but draws at owner.CheckboxSize, and isMixed has
        // no effect on this path.
        Size checkboxSize = SystemInformation.MenuCheckSize;

        int height = checkboxSize.Height > itemHeight ? itemHeight : checkboxSize.Height;

        Point checkboxLocation = new Point(x + (owner.CheckboxSize.Width - checkboxSize.Width) / 2 + checkboxPadding.Left, y + (owner.CheckboxSize.Height - height) / 2 + checkboxPadding.Top);

        ButtonState state = ButtonState.Flat;

        if (isChecked)
          state |= ButtonState.Checked;

        if (isPressedOrHot)
          state |= ButtonState.Pushed;

        ControlPaint.DrawCheckBox(g, checkboxLocation.X, checkboxLocation.Y, owner.CheckboxSize.Width, owner.CheckboxSize.Height, state);
      }

      // x moves past the checkbox slot and both horizontal paddings, whichever path drew it.
      x += owner.CheckboxSize.Width + checkboxPadding.Horizontal;
    }

    public static TextFormatFlags GetFormatFlags(ItemTextAlignment alignment, bool multiline, bool showPrefix, bool characterWrap, bool padding) {
      // multiline chooses word wrapping; otherwise text stays on one line.
      TextFormatFlags result = multiline ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;

      // TextFormatFlags.Default is zero, so left and top alignment come from the absence of the
      // other alignment flags.
      if ((alignment & ItemTextAlignment.HorizontalLeft) != 0)
        result |= TextFormatFlags.Default;
      if ((alignment & ItemTextAlignment.HorizontalCenter) != 0)
        result |= TextFormatFlags.HorizontalCenter;
      if ((alignment & ItemTextAlignment.HorizontalRight) != 0)
        result |= TextFormatFlags.Right;
      if ((alignment & ItemTextAlignment.VerticalBottom) != 0)
        result |= TextFormatFlags.Bottom;
      if ((alignment & ItemTextAlignment.VerticalCenter) != 0)
        result |= TextFormatFlags.VerticalCenter;
      if ((alignment & ItemTextAlignment.VerticalTop) != 0)
        result |= TextFormatFlags.Default;

      // With NoPrefix an ampersand is drawn as is instead of underlining the next character.
      if (!showPrefix)
        result |= TextFormatFlags.NoPrefix;

      result |= TextFormatFlags.ExpandTabs;
      if (padding)
        result |= TextFormatFlags.LeftAndRightPadding;
      else
        result |= TextFormatFlags.NoPadding;

      // characterWrap maps to TextBoxControl.
      if (characterWrap)
        result |= TextFormatFlags.TextBoxControl;

      return result;
    }

    public static void DrawColumnHeader(Graphics g, string text, Rectangle bounds, ListItemRenderFlags flags, IItemOwnerControl owner, TextFormatFlags textFlags) {
      Color color;

      // With themes, disabled overrides everything and selected overrides hovered; the text color
      // is then read from the same renderer.
      if (CanUseThemesRenderer()) {
        VisualStyleRenderer renderer;

        if (owner.Enabled) {
          renderer = rendererColumnIdle;
          if ((flags & ListItemRenderFlags.Hovered) != 0)
            renderer = rendererColumnHovered;
          if ((flags & ListItemRenderFlags.Selected) != 0)
            renderer = rendererColumnSelected;
        }
        else
          renderer = rendererColumnDisabled;

        renderer.DrawBackground(g, bounds);
        color = renderer.GetColor(ColorProperty.TextColor);
      }
      else {
        // Without themes, hover is ignored and only selection changes the background.
        Color backColor;

        if (owner.Enabled) {
          color = SystemColors.MenuText;

          if ((flags & ListItemRenderFlags.Selected) != 0)
            backColor = SystemColors.MenuHighlight;
          else
            backColor = SystemColors.MenuBar;
        }
        else {
          backColor = SystemColors.InactiveCaption;
          color = SystemColors.InactiveCaptionText;
        }

        using (Brush b = new SolidBrush(backColor))
          g.FillRectangle(b, bounds);
      }

      // Both paths draw the text inside bounds shrunk by HeaderPadding on every side.
      TextRenderer.DrawText(g, text, owner.Font, new Rectangle(bounds.X + owner.HeaderPadding.Left, bounds.Y + owner.HeaderPadding.Top, bounds.Width - owner.HeaderPadding.Horizontal, bounds.Height - owner.HeaderPadding.Vertical), color, textFlags);
    }

    /// <summary>
    /// Only the sign of location is used: a positive coordinate pins the image to the right or
    /// bottom edge, zero or negative centers it. With client width 200 and image width 50, x is 150
    /// or 75.
    /// </summary>
    public static void DrawWatermark(Graphics g, Image image, Point location, Control owner) {
      if (image == null)
        return; // no image - nothing to draw

      Size clientSizeBuffer = owner.ClientSize;

      int x = 0;
      int y = 0;

      if (location.X > 0)
        x += clientSizeBuffer.Width - image.Width;
      else
        x += (clientSizeBuffer.Width - image.Width) / 2;

      if (location.Y > 0)
        y += clientSizeBuffer.Height - image.Height;
      else
        y += (clientSizeBuffer.Height - image.Height) / 2;

      g.DrawImage(image, x, y, image.Width, image.Height);
    }

    /// <summary>
    /// Adds ascent and descent in design units and scales by font.Size over the em height, so the
    /// result is in the font's Unit. Example: (1854 + 434) * 12 / 2048 = 13.4, truncated to 13.
    /// </summary>
    public static int PixelHeight(this Font font) {
      int emHeight = font.FontFamily.GetEmHeight(font.Style);
      int ascHeight = font.FontFamily.GetCellAscent(font.Style);
      int dscHeight = font.FontFamily.GetCellDescent(font.Style);
      return (int)((ascHeight + dscHeight) * font.Size / emHeight);
    }
  }
}
