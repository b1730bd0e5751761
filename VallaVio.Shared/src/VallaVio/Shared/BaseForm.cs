/*
 * Provides a base window that paints its own header band and footer line. DrawFormHeader runs on
 * every paint and draws a caption strip filled in FillColor, an optional filled footer, separator
 * lines and an optional border in LineColor, the header text and the application icon. Most
 * appearance setters store the value and call Invalidate, so the next paint shows the change. The
 * header font is fitted once and cached in realHeaderFont, and only the HeaderFont and HeaderText
 * setters clear that cache. Static helpers open a link or a mailto address through the shell and
 * show a message box if the launch fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  public class BaseForm: Form
  {
    /// <summary>
    /// Icon painted at the top-left of the header; it is set in OnLoad, so it is null before the
    /// form loads.
    /// </summary>
    private Icon appIcon;

    private bool showIcon = true;
    private bool drawBorder;
    private Label versionLabel;

    private int captionHeight = 50;
    private int footerHeight = 40;
    private Color fillColor = Color.White;
    private Color lineColor = Color.Gray;

    private Point headerPosition = new Point(55, 3);
    private Font headerFont = new Font("Segoe UI", 16);
    /// <summary>
    /// Font actually used for the header text after fitting. It may be the same object as
    /// headerFont, which is why it is disposed only when the two differ.
    /// </summary>
    private Font realHeaderFont;
    private Color headerColor = Color.Black;
    private String headerText = "header";

    private bool fillFooter;

    private int minFontSize = 12;

    public BaseForm()
    {
      // Double buffering keeps the custom header painting from flickering on repaint.
      DoubleBuffered = true;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The header icon is kept even while ShowHeaderIcon is off, so turning it on shows it.
      Icon = LoadIcon();
      appIcon = Icon;
    }

    public static Icon LoadAppIcon()
    {
      // Uses the icon associated with the entry executable; any failure, such as there being no
      // entry assembly, gives null.
      try
      {
        return Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Subclasses can override this to supply a different window and header icon; OnLoad calls it
    /// once.
    /// </summary>
    protected virtual Icon LoadIcon()
    {
      return LoadAppIcon();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      DrawFormHeader(e.Graphics);
    }

    [DefaultValue(12)]
    public int MinFontSize
    {
      get { return minFontSize; }
      set { minFontSize = value; Invalidate(); }
    }

    protected Label VersionLabel
    {
      get { return versionLabel; }
      set
      {
        versionLabel = value;
        // Shows the first three version parts, for example 1.4.2 from 1.4.2.0.
        value.Text = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
      }
    }

    [DefaultValue(40)]
    public int FooterHeight
    {
      get { return footerHeight; }
      set { footerHeight = value; Invalidate(); }
    }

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
      set { captionHeight = value; Invalidate(); }
    }

    [DefaultValue(true)]
    public bool ShowHeaderIcon
    {
      get { return showIcon; }
      set { showIcon = value; Invalidate(); }
    }

    public Color FillColor
    {
      get { return fillColor; }
      set { fillColor = value; Invalidate(); }
    }

    public Color LineColor
    {
      get { return lineColor; }
      set { lineColor = value; Invalidate(); }
    }

    [DefaultValue(false)]
    public bool FillFooter
    {
      get { return fillFooter; }
      set { fillFooter = value; Invalidate(); }
    }

    public Point HeaderPosition
    {
      get { return headerPosition; }
      set { headerPosition = value; Invalidate(); }
    }

    public Font HeaderFont
    {
      get { return headerFont; }
      set
      {
        // Drops the fitted font made from the old one, as HeaderText does.
        if (realHeaderFont != null && realHeaderFont != headerFont)
          realHeaderFont.Dispose();
        realHeaderFont = null;
        headerFont = value;
        Invalidate();
      }
    }

    public Color HeaderColor
    {
      get { return headerColor; }
      set { headerColor = value; Invalidate(); }
    }

    public String HeaderText
    {
      get { return headerText; }
      set
      {
        headerText = value;

        if (realHeaderFont != null && realHeaderFont != headerFont)
          realHeaderFont.Dispose();
        realHeaderFont = null;
        Invalidate();
      }
    }

    protected void DrawFormHeader(Graphics g)
    {
      int headerTextWidth = ClientSize.Width - headerPosition.X;

      // Shrinks the font one point at a time until the text fits right of the header position.
      // With width 400 and X 55, that leaves 345 pixels. The smallest size tried is one under
      // MinFontSize. Each replaced font is disposed unless it is the configured one.
      if (realHeaderFont == null)
      {
        realHeaderFont = headerFont;
        // Measurement uses GDI+ MeasureString while drawing below uses TextRenderer, so the widths
        // can differ slightly; text that is still too wide is cut by EndEllipsis.
        while (g.MeasureString(headerText, realHeaderFont).Width > headerTextWidth)
        {
          if (realHeaderFont.Size < minFontSize)
            break;
          
          Font curFont = realHeaderFont;

          realHeaderFont = new Font(realHeaderFont.FontFamily, realHeaderFont.Size - 1);
          if (curFont != headerFont)
            curFont.Dispose();
        }
      }

      // Fills come first so that the lines and text drawn afterwards stay visible.
      using (Brush p = new SolidBrush(fillColor))
      {
        g.FillRectangle(p, 0, 0, ClientSize.Width, captionHeight);
        if (fillFooter)
          g.FillRectangle(p, 0, ClientSize.Height - footerHeight, ClientSize.Width, footerHeight);
      }

      using (Pen p = new Pen(lineColor))
      {
        g.DrawLine(p, 0, captionHeight, ClientSize.Width, captionHeight);
        // The footer separator line is drawn whether or not FillFooter is set.
        g.DrawLine(p, 0, ClientSize.Height - footerHeight, ClientSize.Width, ClientSize.Height - footerHeight);
      }

      // border, after the fills so they do not cover it
      if (drawBorder)
      {
        using (Pen frameP = new Pen(lineColor))
          g.DrawRectangle(frameP, new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1));
      }

      if (!String.IsNullOrEmpty(headerText))
      {
        // The text box starts at HeaderPosition, reaches the right edge and is 100 pixels high.
        TextRenderer.DrawText(g, headerText, realHeaderFont, new Rectangle(headerPosition.X, headerPosition.Y,
            ClientSize.Width - headerPosition.X, 100), headerColor,
            TextFormatFlags.EndEllipsis);
      }

      // A fixed 32 by 32 box at (12, 9) holds the icon, left of the default HeaderPosition of (55,
      // 3); the icon is not drawn in design mode.
      if (!DesignMode && showIcon)
        g.DrawIcon(appIcon, new Rectangle(12, 9, 32, 32));
    }

    public static void OpenUrl(IWin32Window owner, String url)
    {
      try
      {
        // Only Win32Exception is caught and shown; other exceptions from Process.Start reach the
        // caller.
        Process.Start(url);
      }
      catch (Win32Exception ex)
      {
        MessageBox.Show(owner, "Failed to start web-browser: " + ex.Message,
            "Failed to start web-browser.");
      }
    }

    public static void OpenEmail(IWin32Window owner, String address)
    {
      try
      {
        // The address is inserted after mailto: unchanged, without any encoding.
        Process.Start(String.Format("mailto:{0}", address));
      }
      catch (Win32Exception ex)
      {
        MessageBox.Show(owner, "Failed to start e-mail client: " + ex.Message,
            "Failed to start e-mail client.");
      }
    }

    /// <summary>
    /// These instance shortcuts use this form as the owner of any error message box.
    /// </summary>
    protected void OpenUrl(String url)
    {
      OpenUrl(this, url);
    }

    protected void OpenEmail(String address)
    {
      OpenEmail(this, address);
    }
  }
}
