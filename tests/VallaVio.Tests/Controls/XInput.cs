using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace VallaVio.Tests.Controls
{
  /// <summary>
  /// Real pointer and key input on the Xvfb display (XTest), and the screen's pixels.
  /// </summary>
  static class XInput
  {
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
    [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
    [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
    [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);
    [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, ulong delay);

    [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, ref IntPtr data, int count);

    static readonly IntPtr display = XOpenDisplay(IntPtr.Zero);

    public const int Up = 0xff52, Down = 0xff54, Space = 0x20;

    public static void Pump(int ms = 150)
    {
      var end = DateTime.Now.AddMilliseconds(ms);
      while (DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(10);
      }
    }

    public static void Move(Point screen)
    {
      XTestFakeMotionEvent(display, -1, screen.X, screen.Y, 0);
      XFlush(display);
      Pump();
    }

    public static void Button(bool press)
    {
      XTestFakeButtonEvent(display, 1, press, 0);
      XFlush(display);
      Pump();
    }

    public static void Click(Point screen)
    {
      Move(screen);
      Button(true);
      Button(false);
    }

    /// <summary>
    /// Keys go through the message loop's key preprocessing only under Application.Run, so they
    /// are sent from inside it.
    /// </summary>
    public static void Key(int keysym)
    {
      uint code = XKeysymToKeycode(display, (IntPtr)keysym);
      XTestFakeKeyEvent(display, code, true, 0);
      XTestFakeKeyEvent(display, code, false, 0);
      XFlush(display);
    }

    /// <summary>
    /// Names the form as the display's active window, as a window manager would (Xvfb has none,
    /// so Form.ActiveForm stays null otherwise).
    /// </summary>
    public static void MakeActive(Form form)
    {
      IntPtr window = form.Handle;
      XChangeProperty(display, XDefaultRootWindow(display), XInternAtom(display, "_NET_ACTIVE_WINDOW", false), (IntPtr)33, 32, 0, ref window, 1);
      XFlush(display);
      Pump();
    }

    public static Color Pixel(Point screen)
    {
      using (var bitmap = new Bitmap(1, 1))
      {
        using (var g = Graphics.FromImage(bitmap))
          g.CopyFromScreen(screen, Point.Empty, bitmap.Size);
        return bitmap.GetPixel(0, 0);
      }
    }

    /// <summary>
    /// Shows the form under Application.Run and runs the steps one per timer tick, then closes it.
    /// </summary>
    public static void Run(Form form, params Action[] steps)
    {
      Exception error = null;
      int next = 0;
      var timer = new System.Windows.Forms.Timer { Interval = 200 };
      timer.Tick += (s, e) =>
      {
        try
        {
          if (next < steps.Length && error == null)
          {
            steps[next++]();
            return;
          }
        }
        catch (Exception ex)
        {
          error = ex;
        }

        timer.Stop();
        form.Close();
      };
      form.StartPosition = FormStartPosition.Manual;
      form.Location = Point.Empty;
      form.Shown += (s, e) =>
      {
        // Key events reach the window that holds the X input focus; with no window manager on the
        // display, the pointer over the form and an activation give it.
        Move(form.PointToScreen(new Point(form.ClientSize.Width / 2, form.ClientSize.Height / 2)));
        form.Activate();
        timer.Start();
      };
      Application.Run(form);
      timer.Dispose();
      if (error != null)
        throw new Exception("Step " + next + " failed", error);
    }
  }
}
