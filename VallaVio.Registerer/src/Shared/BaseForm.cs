/*
 * A Windows Forms base form that paints a top caption band and a bottom footer line over its
 * client area, with the application icon and a header text. The header text is shrunk until it
 * fits the width. Every appearance property setter stores its value and calls Invalidate, so
 * OnPaint redraws through DrawFormHeader. The fitted header font is cached in realHeaderFont and
 * reset whenever the text or font changes. Helper methods open a URL or mail address through the
 * shell and show a message box if that fails.
 */
namespace VallaVio.Shared
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Drawing;
  using System.Reflection;
  using System.Windows.Forms;

  internal class BaseForm : Form
  {
    private Icon appIcon;
    private Label versionLabel;
    /// <summary>
    /// Height in pixels of the top band; the caption line is drawn at this y.
    /// </summary>
    private int captionHeight = 50;
    /// <summary>
    /// Distance in pixels from the bottom of the client area to the footer line.
    /// </summary>
    private int footerHeight = 40;

    private bool fillFooter;

    private Color fillColor = Color.White;
    private Font headerFont = new Font("Segoe UI", 16);

    private Point headerPosition = new Point(55, 3);
    private string headerText = "header";
    private Color headerColor = Color.Black;

    private Color lineColor = Color.Gray;
    /// <summary>
    /// Either the same object as headerFont or a smaller font this form created and must dispose;
    /// null means it is recomputed at the next paint.
    /// </summary>
    private Font realHeaderFont;

    public BaseForm()
    {
      // The icon is kept in appIcon as well so DrawFormHeader can paint it; if loading failed,
      // both stay null.
      Icon = appIcon = LoadIcon();

      DoubleBuffered = true;
    }

    protected virtual Icon LoadIcon()
    {
      try
      {
        // Any exception here, such as when there is no entry assembly, gives null instead of
        // stopping construction.
        return Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
      }
      catch
      {
        return null;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // The header is drawn after the base painting, so it lies on top of the background.
      DrawFormHeader(e.Graphics);
    }

    protected Label VersionLabel
    {
      get { return versionLabel; }
      set
      {
        versionLabel = value;
        value.Text = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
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
        // The fitted font was made from the old font, so it is dropped like in HeaderText.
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
      set
      {
        headerColor = value;
        Invalidate();
      }
    }

    public string HeaderText
    {
      get { return headerText; }
      set
      {
        headerText = value;
        // Only a derived font is disposed, because headerFont may be shared with the caller.
        if (realHeaderFont != null && realHeaderFont != headerFont)
          realHeaderFont.Dispose();
        realHeaderFont = null;
        Invalidate();
      }
    }

    protected void DrawFormHeader(Graphics g)
    {
      // Room for the text from its X position to the right edge, e.g. client width 400 and X 55
      // give 345 pixels.
      int stringWidthMax = ClientSize.Width - HeaderPosition.X;
      // The fitted font is cached until HeaderText or HeaderFont changes; a font of 16 that
      // measures too wide steps to 15, 14 and so on until the text fits, or down to size 1.
      if (realHeaderFont == null)
      {
        realHeaderFont = headerFont;
        while (g.MeasureString(headerText, realHeaderFont).Width > stringWidthMax && realHeaderFont.Size > 1)
        {
          Font old = realHeaderFont;
          realHeaderFont = new Font(realHeaderFont.FontFamily, realHeaderFont.Size - 1);
          // Each intermediate smaller font is freed once replaced, but the original headerFont is
          // kept.
          if (old != headerFont)
            old.Dispose();
        }
      }

      using (Brush brush = new SolidBrush(fillColor))
      {
        // The caption band is always filled, while the footer area is filled only when FillFooter
        // is set.
        g.FillRectangle(brush, 0, 0, ClientSize.Width, captionHeight);
        if (fillFooter)
          g.FillRectangle(brush, 0, ClientSize.Height - footerHeight, ClientSize.Width, footerHeight);
      }

      using (Pen pen = new Pen(lineColor))
      {
        // Both separator lines are drawn whether or not the footer is filled.
        g.DrawLine(pen, 0, captionHeight, ClientSize.Width, captionHeight);
        g.DrawLine(
          pen,
          0,
          ClientSize.Height - footerHeight,
          ClientSize.Width,
          ClientSize.Height - footerHeight);
      }

      // The text is drawn in the cached fitted font; null or empty text draws nothing.
      if (!string.IsNullOrEmpty(headerText))
        using (Brush brush = new SolidBrush(HeaderColor))
          g.DrawString(headerText, realHeaderFont, brush, HeaderPosition);

      // The icon is skipped in the designer, where the entry assembly differs, and when it could
      // not be loaded.
      if (!DesignMode && appIcon != null)
        g.DrawIcon(appIcon, new Rectangle(12, 9, 32, 32));
    }

    protected void OpenUrl(string url)
    {
      try
      {
        // Process.Start hands the URL to the shell's registered handler; only Win32Exception is
        // caught, so other exceptions reach the caller.
        Process.Start(url);
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        MessageBox.Show(this, "Failed to start web-browser: " + e.Message, "Failed to start web-browser.");
      }
    }

    protected void OpenEmail(string address)
    {
      try
      {
        // The address is inserted into the mailto URI unchanged, with no escaping.
        Process.Start($"mailto:{address}");
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        MessageBox.Show(this, "Failed to start e-mail client: " + e.Message, "Failed to start e-mail client.");
      }
    }
  }
}
