using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using VallaVio.Shared.Controls;
using VallaVio.Shared.Forms;
using VallaVio.Shared.Rest;
using VallaVio.Shared.Rest.Responses;
using Xunit;

namespace VallaVio.Tests.Rest
{
  public class AboutPiecesTests : IDisposable
  {
    private readonly ServiceFixture service = new ServiceFixture();

    public void Dispose()
    {
      service.Dispose();
    }

    /// <summary>
    /// Runs Application.DoEvents every 10 ms until the condition holds, so work queued on this
    /// thread's message loop gets to run; after 10 s it gives up silently and leaves the failure to
    /// the assertion that follows.
    /// </summary>
    static void PumpUntil(Func<bool> done)
    {
      Stopwatch watch = Stopwatch.StartNew();
      while (!done() && watch.ElapsedMilliseconds < 10000)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(10);
      }
    }

    [Fact]
    public void LikesControlLoadsTheCountAndAClickLikes()
    {
      using (Form form = new Form())
      {
        LikesControl likes = new LikesControl { Width = 150, Height = 40 };
        form.Controls.Add(likes);
        form.Show();

        // The load is pumped until complete instead of waited on, so the control keeps handling
        // its messages meanwhile.
        Task load = likes.UpdateLikes();
        PumpUntil(() => load.IsCompleted);
        // The hand cursor is the state the test takes as clickable; after the click the test waits
        // until the cursor changes.
        Assert.Equal(Cursors.Hand, likes.Cursor);

        Controls.XInput.Click(likes.PointToScreen(new System.Drawing.Point(10, 10)));
        PumpUntil(() => likes.Cursor != Cursors.Hand);
      }

      // From the fixture's five likes, the one click leaves six, and the service then refuses
      // another like.
      LikesResponse after = LikesResponse.GetLikes();
      Assert.Equal(6, after.Likes);
      Assert.False(after.CanLike);
    }

    [Fact]
    public void AboutFormPaintsItsHeaderTitleInTheHeaderColor()
    {
      using (BaseAboutForm form = new BaseAboutForm { HeaderText = "About the example", HeaderColor = Color.Red, ShowHeaderIcon = false })
      {
        form.StartPosition = FormStartPosition.Manual;
        form.Location = Point.Empty;
        form.Show();
        Controls.XInput.Pump(300);

        Point origin = form.PointToScreen(Point.Empty);
        // Scans a 150 by 40 band starting 55 pixels right of the client origin for any strongly
        // red pixel, so antialiased edges of the title still count.
        bool titleShown = Enumerable.Range(0, 40).Any(y => Enumerable.Range(55, 150).Any(x =>
        {
          Color pixel = Controls.XInput.Pixel(new Point(origin.X + x, origin.Y + y));
          return pixel.R > 200 && pixel.G < 80 && pixel.B < 80;
        }));
        Assert.True(titleShown);
      }
    }

    /// <summary>
    /// Exposes GetFullCopyrightString to the tests and renders the client area off-screen through
    /// DrawToBitmap.
    /// </summary>
    class HeaderForm : VallaVio.Shared.BaseAboutForm
    {
      public string FullCopyright(System.Reflection.Assembly assembly) => GetFullCopyrightString(assembly);

      public Bitmap Paint()
      {
        Bitmap bitmap = new Bitmap(ClientSize.Width, ClientSize.Height);
        DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
        return bitmap;
      }
    }

    /// <summary>
    /// Counts the rows 0 to 99 that hold at least one strongly red pixel in columns 55 to 354; a
    /// larger title font covers more rows.
    /// </summary>
    static int RedRows(Bitmap bitmap) => Enumerable.Range(0, 100).Count(y => Enumerable.Range(55, 300).Any(x =>
    {
      Color pixel = bitmap.GetPixel(x, y);
      return pixel.R > 200 && pixel.G < 80 && pixel.B < 80;
    }));

    [Fact]
    public void HeaderShowsAnIconTurnedOnLaterAndFollowsANewFont()
    {
      using (HeaderForm form = new HeaderForm { Width = 600, Height = 300, HeaderText = "Header", HeaderColor = Color.Red, ShowHeaderIcon = false })
      {
        form.HeaderFont = new Font(FontFamily.GenericSansSerif, 8);
        form.Show();
        Controls.XInput.Pump();
        int small = RedRows(form.Paint());

        // Both changes come after the form is shown, so the header must react to them later, not
        // only at creation.
        form.ShowHeaderIcon = true;
        form.HeaderFont = new Font(FontFamily.GenericSansSerif, 20);
        Bitmap painted = form.Paint();
        Assert.True(RedRows(painted) > small);
        // At least one pixel in columns 12 to 43 of row 25 must be non-white, where the test
        // expects the icon switched on above.
        Assert.Contains(Enumerable.Range(12, 32), x => painted.GetPixel(x, 25).ToArgb() != Color.White.ToArgb());
      }
    }

    [Fact]
    public void CopyrightStringsComeFromTheAssemblyAndItsReferences()
    {
      // The full string is the assembly name, a space, its version and then the text
      // GetCopyrightString returns.
      using (HeaderForm form = new HeaderForm())
        Assert.Equal("VallaVio.Shared " + typeof(RestApi).Assembly.GetName().Version + ". Copyright © VallaVio", form.FullCopyright(typeof(RestApi).Assembly));
      Assert.Equal("Copyright © VallaVio", BaseAboutForm.GetCopyrightString(typeof(RestApi).Assembly));
      Assert.Contains(BaseAboutForm.GetSatelliteAssembliesCopyrights(typeof(AboutPiecesTests).Assembly),
        s => s.StartsWith("VallaVio.Shared") && s.EndsWith(". Copyright © VallaVio"));
    }
  }
}
