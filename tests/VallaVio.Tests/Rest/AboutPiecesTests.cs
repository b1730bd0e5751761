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

        Task load = likes.UpdateLikes();
        PumpUntil(() => load.IsCompleted);
        Assert.Equal(Cursors.Hand, likes.Cursor);

        Controls.XInput.Click(likes.PointToScreen(new System.Drawing.Point(10, 10)));
        PumpUntil(() => likes.Cursor != Cursors.Hand);
      }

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
        bool titleShown = Enumerable.Range(0, 40).Any(y => Enumerable.Range(55, 150).Any(x =>
        {
          Color pixel = Controls.XInput.Pixel(new Point(origin.X + x, origin.Y + y));
          return pixel.R > 200 && pixel.G < 80 && pixel.B < 80;
        }));
        Assert.True(titleShown);
      }
    }

    [Fact]
    public void CopyrightStringsComeFromTheAssemblyAndItsReferences()
    {
      Assert.Equal("Copyright © VallaVio", BaseAboutForm.GetCopyrightString(typeof(RestApi).Assembly));
      Assert.Contains(BaseAboutForm.GetSatelliteAssembliesCopyrights(typeof(AboutPiecesTests).Assembly),
        s => s.StartsWith("VallaVio.Shared") && s.EndsWith(". Copyright © VallaVio"));
    }
  }
}
