using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  /// <summary>
  /// Busy spinner: a ring of dots in ForeColor that turns while IndicatorEnabled is set, and shows
  /// nothing otherwise.
  /// </summary>
  public class Indicator: Control
  {
    private const int DOTS = 8;

    private readonly Timer timer = new Timer();
    private bool indicatorEnabled;
    private Control linkedControl;
    private int step;

    public Indicator()
    {
      SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
        ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);

      timer.Interval = 100;
      timer.Tick += (sender, e) =>
      {
        step = (step + 1) % DOTS;
        Invalidate();
      };
    }

    [DefaultValue(false)]
    public bool IndicatorEnabled
    {
      get { return indicatorEnabled; }
      set
      {
        indicatorEnabled = value;
        timer.Enabled = value;
        if (linkedControl != null)
          linkedControl.Visible = !value;
        Invalidate();
      }
    }

    /// <summary>
    /// A control the spinner stands in for: it is hidden while the spinner turns.
    /// </summary>
    [DefaultValue(null)]
    public Control LinkedControl
    {
      get { return linkedControl; }
      set { linkedControl = value; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      if (!indicatorEnabled)
        return;

      float size = Math.Min(ClientSize.Width, ClientSize.Height);
      float dot = size / 5f;
      float radius = (size - dot) / 2f;
      PointF center = new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f);

      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      for (int i = 0; i < DOTS; i++)
      {
        // The dot at the current step is the darkest; the ones behind it fade out.
        int age = (step - i + DOTS) % DOTS;
        double angle = Math.PI * 2 * i / DOTS;
        using (Brush brush = new SolidBrush(Color.FromArgb(255 - age * 200 / DOTS, ForeColor)))
          e.Graphics.FillEllipse(brush, center.X + (float)Math.Cos(angle) * radius - dot / 2,
            center.Y + (float)Math.Sin(angle) * radius - dot / 2, dot, dot);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        timer.Dispose();

      base.Dispose(disposing);
    }
  }
}
