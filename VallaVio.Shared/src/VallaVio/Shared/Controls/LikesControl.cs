/*
 * Shows a star with a like count. UpdateLikes fetches the count and whether the user may like off
 * the UI thread, and Update stores that state on the UI thread and repaints. Until the first
 * Update only the background is painted, except in the designer, which shows a sample. A click
 * while liking is allowed sends a like in the background and passes the outcome to Update. The
 * star is an outline when liking is possible and filled otherwise, and it changes colour on hover
 * only while liking is allowed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;
using VallaVio.Shared.Rest.Responses;
using VallaVio.Shared.WinApi;

namespace VallaVio.Shared.Controls
{
  public class LikesControl: Control
  {
    private Font likesFont;

    /// <summary>
    /// Ratio of the inner star points to the outer radius: with 0.6 and a 32-pixel star, the inner
    /// points sit 9.6 pixels from the centre and the outer ones 16.
    /// </summary>
    private float smallRadius = 0.6f;
    private int starSize = 32;
    private int starTextMargin = 4;
    /// <summary>
    /// Set by Update and never cleared, so once data has arrived the count is always drawn.
    /// </summary>
    private bool canShowLikes = false;
    private int likesCount = 0;
    private bool canLike = false;
    private bool isThankYou = false;
    private string thankYouText = "Thank you!";
    private bool isHovered = false;

    private Color likesColor = Color.DimGray;
    private Color thankYouColor = Color.Black;
    private Color starColorIdle = Color.DimGray;
    private Color starColorHovered = Color.DodgerBlue;

    public LikesControl()
    {
      // With Opaque and AllPaintingInWmPaint the framework erases no background, so OnPaint must
      // fill the whole client area itself.
      SetStyle(ControlStyles.ContainerControl, false);
      SetStyle(ControlStyles.DoubleBuffer, false);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      SetStyle(ControlStyles.Opaque, true);
      
      likesFont = DefaultFont;
    }

    [DefaultValue(0.6f)]
    public float SmallRadius
    {
      get { return smallRadius; }
      set { smallRadius = value; Invalidate(); }
    }

    [DefaultValue(32)]
    public int StarSize
    {
      get { return starSize; }
      set { starSize = value; Invalidate(); }
    }

    [DefaultValue(4)]
    public int StarTextMargin
    {
      get { return starTextMargin; }
      set { starTextMargin = value; Invalidate(); }
    }

    public string ThankYouText
    {
      get { return thankYouText; }
      // This setter, ThankYouColor and StarColorHovered do not repaint; a new value shows on the
      // next paint.
      set { thankYouText = value; }
    }

    public Font LikesFont
    {
      get { return likesFont; }
      set { likesFont = value; Invalidate(); }
    }

    public Color LikesColor
    {
      get { return likesColor; }
      set { likesColor = value; Invalidate(); }
    }

    public Color ThankYouColor
    {
      get { return thankYouColor; }
      set { thankYouColor = value; }
    }

    public Color StarColorIdle
    {
      get { return starColorIdle; }
      set { starColorIdle = value; Invalidate(); }
    }

    public Color StarColorHovered
    {
      get { return starColorHovered; }
      set { starColorHovered = value; }
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter(e);
      // Hover is tracked only while a like can be given, so otherwise the star keeps the idle
      // colour.
      if (!canLike)
        return;

      isHovered = true;
      Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      if (!canLike)
        return;

      isHovered = false;
      Invalidate();
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (!canLike)
        return;

      // The service call runs off the UI thread, and Update marshals back through Invoke. canLike
      // is cleared first, so a second click before the result arrives sends nothing; the count is
      // read here, on the UI thread.
      canLike = false;
      int count = likesCount;
      Task.Run(
        () =>
        {
          LikeResult result = LikesResponse.AddLike();
          // Any result other than Ok or NotAdded puts the control back as it was, so the user can
          // click again.
          if (result == LikeResult.Ok)
            Update(count + 1, false, true);
          else if (result == LikeResult.NotAdded)
            Update(count, false, false);
          else
            Update(count, true, false);
        }
      );
    }

    protected override void OnPaddingChanged(EventArgs e)
    {
      base.OnPaddingChanged(e);
      Invalidate();
    }

    /// <summary>
    /// Angle is in radians and screen Y grows downward, so -π/2 points straight up.
    /// </summary>
    private static PointF GetRadialPoint(PointF center, double angle, float r)
    {
      return new PointF(
        (float) (center.X + Math.Cos(angle) * r),
        (float) (center.Y + Math.Sin(angle) * r)
      );
    }

    private static void DrawStar(Graphics g, Rectangle rect, Color color, float smallR, bool isOutline)
    {
      // Ten vertices alternate outer and inner radius 36° apart, starting at the top, which gives
      // five points.
      const int npoints = 10;
      const double step = Math.PI * 2d / npoints;

      // Only the width sets the radii; the height moves only the centre, so a tall rectangle still
      // gives a star sized by its width.
      float smallRadius = rect.Width / 2f * smallR;
      float bigRadius = rect.Width / 2f;

      PointF center = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
      PointF[] points = new PointF[npoints];

      double currentAngle = -Math.PI / 2d;
      bool small = false;
      for (int i = 0; i < npoints; i++)
      {
        points[i] = GetRadialPoint(center, currentAngle, small ? smallRadius : bigRadius);

        currentAngle += step;
        small = !small;
      }

      if (isOutline)
        using (Pen pen = new Pen(color, 2))
          g.DrawPolygon(pen, points);
      else
        using (Brush brush = new SolidBrush(color))
          g.FillPolygon(brush, points);
    }

    /// <summary>
    /// A failed status leaves the current state and painting unchanged.
    /// </summary>
    public async Task UpdateLikes()
    {
      LikesResponse response = await Task.Run(() => LikesResponse.GetLikes());
      if (response.Status != RestResponseStatus.Ok)
        return;

      // When liking is no longer allowed, the thank-you text is shown under the star.
      Update(response.Likes, response.CanLike, !response.CanLike);
    }

    private void Update(int count, bool canLike, bool isThankYou)
    {
      if (InvokeRequired)
      {
        // Invoke blocks the calling worker thread until this update has run on the UI thread.
        Invoke(new Action(() => Update(count, canLike, isThankYou)));
        return;
      }

      canShowLikes = true;
      likesCount = count;
      this.canLike = canLike;
      this.isThankYou = isThankYou;
      isHovered = false;

      Cursor = canLike ? Cursors.Hand : Cursors.Arrow;

      // The state is still stored while the parent is being disposed; only the repaint is skipped.
      if (Parent != null && !Parent.Disposing)
        Invalidate();
    }

    private void PaintLikes(Graphics g, string likesStr, bool canLike, bool isThankYou)
    {
      g.SmoothingMode = SmoothingMode.AntiAlias;

      // The star is offset by Padding, and the text rectangle below starts right of it after the
      // margin.
      DrawStar(g, new Rectangle(Padding.Left, Padding.Top, starSize, starSize), 
        isHovered ? starColorHovered : starColorIdle, smallRadius, canLike);
      g.SmoothingMode = SmoothingMode.Default;

      // The text starts right of the star: with Padding.Left 0, Width 100, star 32 and margin 4,
      // it spans x 36 to 100 and is centred on the star's height.
      TextRenderer.DrawText(
        g, likesStr, likesFont, 
        new Rectangle(Padding.Left + starSize + starTextMargin, Padding.Top, Width - Padding.Left - starSize - starTextMargin, starSize), 
        likesColor, TextFormatFlags.HidePrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
      
      // Drawn in the control's Font, not LikesFont, at the star's height plus both vertical
      // paddings, so it sits below the star.
      if (isThankYou)
        TextRenderer.DrawText(
          g, thankYouText, Font,
          new Point(Padding.Left, starSize + Padding.Vertical),
          thankYouColor, TextFormatFlags.NoPadding);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Because the control is opaque, a transparent back colour is imitated by drawing the
      // parent's background here.
      if (BackColor == Color.Transparent)
        VisualStyleRendererSafe.DrawParentBackground(e.Graphics, ClientRectangle, this);
      else
        using (Brush brush = new SolidBrush(BackColor))
          e.Graphics.FillRectangle(brush, ClientRectangle);

      if (DesignMode)
      {
        // The designer sample shows an outline star together with the thank-you text.
        PaintLikes(e.Graphics, "666", true, true);
        return;
      }

      if (canShowLikes)
        PaintLikes(e.Graphics, likesCount.ToString(), canLike, isThankYou);
    }
  }
}
