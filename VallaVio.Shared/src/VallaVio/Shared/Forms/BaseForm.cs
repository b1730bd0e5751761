/*
 * Base window that paints its own header: a filled caption band, an optionally filled footer,
 * separator lines, an optional border, the header text and the application icon. All positions and
 * sizes are in 96-DPI units, scaled by the device DPI. OnLoad loads the icon, creates a DPI-sized
 * static copy shared by all these forms, and applies the static theme provider's colors. OnPaint
 * then calls DrawFormHeader on every repaint. The header font is shrunk to fit the width once and
 * cached in realHeaderFont until HeaderText or HeaderFont is set. The class also offers helpers
 * that open links and mail addresses through the shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace VallaVio.Shared.Forms
{
  public class BaseForm: Form
  {
    public interface IBaseFormThemeProvider
    {
      Color HeaderFillColor { get; }

      Color HeaderTextColor { get; }

      Color BackgroundColor { get; }
    }

    /// <summary>
    /// Static: it is scaled to the DPI of whichever form loaded it first, then reused by every
    /// form.
    /// </summary>
    private static Icon appIcon;

    private int captionHeight = 50;
    private int footerHeight = 40;
    private bool drawBorder;
    private bool showIcon = true;
    private bool ignoreThemes = false;

    private Color fillColor = Color.White;
    private Color lineColor = Color.Gray;
    private Label versionLabel;
    private Point headerPosition = new Point(55, 3);
    private Font headerFont = new Font("Segoe UI Semilight", 16);
    private Color headerColor = Color.Black;
    private string headerText = "header";
    private bool fillFooter = false;
    /// <summary>
    /// The header font fitted to the width; null means it must be recomputed on the next paint. It
    /// may be headerFont itself, which this class never disposes.
    /// </summary>
    private Font realHeaderFont = null;
    private int minFontSize = 12;
    /// <summary>
    /// Static, so one provider themes every form that loads after it is set.
    /// </summary>
    private static IBaseFormThemeProvider themeProvider;

    public BaseForm()
    {
      DoubleBuffered = true;
      // The form is laid out at 96 DPI, so it scales by the ratio of the screen DPI to 96.
      AutoScaleDimensions = new SizeF(96, 96);
      AutoScaleMode = AutoScaleMode.Dpi;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // In design mode icon loading is skipped, so ShowHeaderIcon stays as set.
      if (!DesignMode)
      {
        Icon = LoadIcon();
        // A null icon turns the header icon off for this form.
        if (Icon == null)
          showIcon = false;

        // Only the first form to load with an icon builds appIcon; at 144 DPI the scale is 1.5, so
        // the copy is 48 pixels.
        if (showIcon && appIcon == null)
        {
          float scaleFactor;
          using (Graphics graphics = Graphics.FromHwnd(Handle))
          {
            scaleFactor = graphics.DpiX / 96;
          }

          int size = (int)(32 * scaleFactor);
          appIcon = new Icon(Icon, size, size);
        }
      }

      // Theme colors override the designer values for header fill and header text. IgnoreThemes is
      // read only here, so it must be set before load. A Transparent BackgroundColor keeps the
      // form's own BackColor.
      if(themeProvider != null && !ignoreThemes)
      {
        fillColor = themeProvider.HeaderFillColor;
        headerColor = themeProvider.HeaderTextColor;

        if(themeProvider.BackgroundColor != Color.Transparent)
          BackColor = themeProvider.BackgroundColor;
      }
    }

    /// <summary>
    /// Any exception from the loader yields null, which makes OnLoad hide the header icon.
    /// </summary>
    public static Icon LoadAppIcon()
    {
      try
      {
        return WinApi.IconLoader.GetApplicationIcon();
      }
      catch
      {
        return null;
      }
    }

    protected virtual string AssemblyVersionToString(Version version)
    {
      return version.ToString(3);
    }

    protected virtual Icon LoadIcon()
    {
      return LoadAppIcon();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      DrawFormHeader(e.Graphics);
    }

    /// <summary>
    /// The size below which the fitting loop stops shrinking; changing it repaints, but it does not
    /// discard a font that was already fitted.
    /// </summary>
    [DefaultValue(12)]
    public int MinFontSize
    {
      get { return minFontSize; }
      set
      {
        minFontSize = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Assigning a label immediately writes the entry assembly's version into it through
    /// AssemblyVersionToString.
    /// </summary>
    protected Label VersionLabel
    {
      get { return versionLabel; }
      set
      {
        versionLabel = value;
        value.Text = AssemblyVersionToString(Assembly.GetEntryAssembly().GetName().Version);
      }
    }

    [DefaultValue(40)]
    public int FooterHeight
    {
      get { return footerHeight; }
      set
      {
        footerHeight = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Unlike most properties here, changing this does not repaint by itself.
    /// </summary>
    [DefaultValue(false)]
    public bool DrawBorder
    {
      get { return drawBorder; }
      set { drawBorder = value; }
    }

    [DefaultValue(50)]
    public int CaptionHeight
    {
      get { return captionHeight; }
      set
      {
        captionHeight = value;
        Invalidate();
      }
    }

    [DefaultValue(true)]
    public bool ShowHeaderIcon
    {
      get { return showIcon; }
      set
      {
        showIcon = value;
        Invalidate();
      }
    }

    public Color FillColor
    {
      get { return fillColor; }
      set
      {
        fillColor = value;
        Invalidate();
      }
    }

    public Color LineColor
    {
      get { return lineColor; }
      set
      {
        lineColor = value;
        Invalidate();
      }
    }

    [DefaultValue(false)]
    public bool FillFooter
    {
      get { return fillFooter; }
      set
      {
        fillFooter = value;
        Invalidate();
      }
    }

    /// <summary>
    /// In 96-DPI units; X also sets the left edge of the text area, so the width left for text is
    /// the client width minus the scaled X.
    /// </summary>
    public Point HeaderPosition
    {
      get { return headerPosition; }
      set
      {
        headerPosition = value;
        Invalidate();
      }
    }

    public Font HeaderFont
    {
      get { return headerFont; }
      set
      {
        // Drops the fitted font made from the old one, as HeaderText does.
        if(realHeaderFont != null && realHeaderFont != headerFont)
          realHeaderFont.Dispose();
        realHeaderFont = null;
        headerFont = value;
        Invalidate();
      }
    }

    public Color HeaderColor
    {
      get { return headerColor; }
      set
      {
        headerColor = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Setting this discards the fitted font, disposing it unless it is HeaderFont itself, so the
    /// next paint refits the new text.
    /// </summary>
    public string HeaderText
    {
      get { return headerText; }
      set
      {
        headerText = value;
        if(realHeaderFont != null && realHeaderFont != headerFont)
        {
          realHeaderFont.Dispose();
        }
        realHeaderFont = null;
        Invalidate();
      }
    }

    [DefaultValue(false)]
    public bool IgnoreThemes
    {
      get { return ignoreThemes; }
      set { ignoreThemes = value; }
    }

    /// <summary>
    /// Paints the parts in this order: fills, separator lines, border, text and icon, so each later
    /// part draws over the earlier ones.
    /// </summary>
    protected void DrawFormHeader(Graphics g)
    {
      float scaleFactor = g.DpiX / 96;
      int textWidth = ClientSize.Width - (int)(headerPosition.X * scaleFactor);

      // Fitting loop: starting from HeaderFont, the size drops by one point while the text is
      // wider than the area, and stops once the size is below MinFontSize. The check comes before
      // each step, so with size 16 and a minimum of 12 the font can reach 11. Intermediate fonts
      // are disposed; HeaderFont never is.
      if(realHeaderFont == null)
      {
        realHeaderFont = headerFont;
        while (g.MeasureString(headerText, realHeaderFont).Width > textWidth)
        {
          if (realHeaderFont.Size < minFontSize)
            break;

          Font temp = realHeaderFont;
          realHeaderFont = new Font(realHeaderFont.FontFamily, realHeaderFont.Size - 1);

          if (temp != headerFont)
            temp.Dispose();
        }
      }

      // caption background
      using (Brush fillBrush = new SolidBrush(fillColor))
      {
        // The caption and footer heights are scaled; at 144 DPI the default caption of 50 covers
        // 75 pixels.
        g.FillRectangle(fillBrush, 0, 0, ClientSize.Width, captionHeight * scaleFactor);
        if(fillFooter)
          g.FillRectangle(fillBrush, 0, ClientSize.Height - footerHeight * scaleFactor, ClientSize.Width, footerHeight * scaleFactor);
      }

      using (Pen linePen = new Pen(lineColor))
      {
        g.DrawLine(linePen, 0, captionHeight * scaleFactor, ClientSize.Width, captionHeight * scaleFactor);
        // The footer separator is drawn whether or not the footer is filled.
        g.DrawLine(linePen, 0, ClientSize.Height - footerHeight * scaleFactor, ClientSize.Width, ClientSize.Height - footerHeight * scaleFactor);
      }

      // border, after the fills so they do not cover it
      if(drawBorder)
        using (Pen linePen = new Pen(lineColor))
          g.DrawRectangle(linePen, new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1));

      // The text is clipped to a box 100 pixels high and cut with an ellipsis if it still does not
      // fit after shrinking.
      if (!string.IsNullOrEmpty(headerText))
        TextRenderer.DrawText(g, headerText, realHeaderFont,
          new Rectangle((int)(headerPosition.X * scaleFactor), (int)(headerPosition.Y * scaleFactor), (int)(ClientSize.Width - headerPosition.X * scaleFactor), 100), headerColor,
          TextFormatFlags.EndEllipsis);

      // The icon is drawn at 12,9 and is 32 units square, all in 96-DPI units.
      if(!DesignMode && showIcon && appIcon != null)
      {
        g.DrawIcon(appIcon, new Rectangle((int)(12 * scaleFactor), (int)(9 * scaleFactor),
          (int)(32 * scaleFactor), (int)(32 * scaleFactor)));
      }
    }

    /// <summary>
    /// Hands the URL to the shell through Process.Start. Only Win32Exception is caught and shown in
    /// a message box owned by owner; other exceptions propagate.
    /// </summary>
    public static void OpenUrl(IWin32Window owner, string url)
    {
      try
      {
        Process.Start(url);
      }
      catch (Win32Exception ex)
      {
        MessageBox.Show(owner, "Failed to start web-browser: " + ex.Message, "Failed to start web-browser.");
      }
    }

    /// <summary>
    /// Works like OpenUrl, with the address appended to a mailto: prefix.
    /// </summary>
    public static void OpenEmail(IWin32Window owner, string address)
    {
      try
      {
        Process.Start($"mailto:{address}");
      }
      catch (Win32Exception ex)
      {
        MessageBox.Show(owner, "Failed to start e-mail client: " + ex.Message, "Failed to start e-mail client.");
      }
    }

    protected void OpenUrl(string url)
    {
      OpenUrl(this, url);
    }

    protected void OpenEmail(string address)
    {
      OpenEmail(this, address);
    }

    /// <summary>
    /// Forms that have already loaded keep their colors; a new provider affects only forms loaded
    /// afterwards.
    /// </summary>
    public static IBaseFormThemeProvider ThemeProvider
    {
      get { return themeProvider; }
      set { themeProvider = value; }
    }
  }
}
