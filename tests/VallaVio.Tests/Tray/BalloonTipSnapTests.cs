/*
 * Tests two helpers: BalloonTip shows its popup window at a given point, paints its text and hides
 * it again, and SnapFinder picks items among rectangles by direction, by point and by hit.
 */
using System.Drawing;
using System.Windows.Forms;
using Startup;
using TrayIcons;
using Xunit;

namespace VallaVio.Tests.Tray
{
  public class BalloonTipSnapTests
  {
    /// <summary>
    /// Keeps HintText as it stood at paint time, which shows the tip really painted.
    /// </summary>
    class RecordingTip : BalloonTip
    {
      public string Painted;

      protected override void OnPaint(Graphics g, Size size)
      {
        base.OnPaint(g, size);
        Painted = HintText;
      }
    }

    [Fact]
    public void BalloonTipOpensAtThePointWithItsTextAndHides()
    {
      using (var owner = new Form())
      using (var tip = new RecordingTip { OwnerForm = owner, HintText = "Balloon tip text" })
      {
        tip.Show(new Point(40, 50));
        // Pumps for at most about 400 ms, twenty rounds of 20 ms, until the first paint.
        for (int i = 0; i < 20 && tip.Painted == null; i++)
        {
          Application.DoEvents();
          System.Threading.Thread.Sleep(20);
        }

        // The private _tooltip field holds the popup form, whose visibility and location the test
        // checks.
        var window = (Form)typeof(BalloonTip).GetField("_tooltip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tip);
        Assert.True(tip.IsShown);
        Assert.True(window.Visible);
        Assert.Equal(new Point(40, 50), window.Location);
        Assert.Equal("Balloon tip text", tip.Painted);

        tip.Hide();
        Assert.False(tip.IsShown);
        Assert.False(window.Visible);
      }
    }

    [Fact]
    public void SnapFinderFindsTheNearestEnabledItemInEachDirection()
    {
      var finder = new SnapFinder();
      var center = new SnapItem(new Rectangle(100, 100, 20, 20), "center");
      // Disabled and only 10 pixels right of center, so Right must skip it for right at x 160,
      // even though right sits 5 pixels lower.
      var nearRight = new SnapItem(new Rectangle(130, 100, 20, 20), "near right") { Enabled = false };
      var right = new SnapItem(new Rectangle(160, 105, 20, 20), "right");
      var left = new SnapItem(new Rectangle(40, 110, 20, 20), "left");
      var up = new SnapItem(new Rectangle(100, 40, 20, 20), "up");
      var down = new SnapItem(new Rectangle(105, 150, 20, 20), "down");
      var farDown = new SnapItem(new Rectangle(100, 200, 20, 20), "far down");
      // farDown is added before down, so list order cannot decide which one wins below.
      finder.Items.AddRange(new[] { center, nearRight, right, left, up, farDown, down });

      Assert.Same(right, finder.FindNeighbor(center, SnapFinder.SnapDirection.Right));
      Assert.Same(left, finder.FindNeighbor(center, SnapFinder.SnapDirection.Left));
      Assert.Same(up, finder.FindNeighbor(center, SnapFinder.SnapDirection.Up));
      Assert.Same(down, finder.FindNeighbor(center, SnapFinder.SnapDirection.Down));
      // Nothing lies above up, so the search finds no neighbour.
      Assert.Null(finder.FindNeighbor(up, SnapFinder.SnapDirection.Up));

      // The point lies between center and the disabled item; the nearest enabled item to its right
      // is right.
      Assert.Same(right, finder.FindNearestFromPoint(new Point(125, 110), SnapFinder.SnapDirection.Right));
      // The point falls inside the disabled item, which does not count as a hit.
      Assert.Null(finder.FindItemAt(new Point(135, 105)));
      Assert.Same(center, finder.FindItemAt(new Point(105, 105)));
    }
  }
}
