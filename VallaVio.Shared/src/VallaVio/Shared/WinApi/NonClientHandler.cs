using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VallaVio.Shared.WinApi {
  /// <summary>
  /// Reserves a frame of UserOffsets around a control's client area (WM_NCCALCSIZE), paints it
  /// through OnNonClientPaint (WM_NCPAINT) and hands mouse input in it to the control as client
  /// mouse messages, so a point above the client area has a negative y. The control calls
  /// PreWndProc before and PostWndProc after its base WndProc.
  /// Under Mono's WinForms there is no GetWindowDC/RedrawWindow/SetWindowPos: the driver's own
  /// XplatUI calls do the same, and mouse input in the frame arrives as WM_NC* messages (screen
  /// coordinates) even when HTCLIENT is answered, so those are turned into client messages here.
  /// </summary>
  public class NonClientHandler {
    /// <summary>
    /// Frame widths on each side of the client area.
    /// </summary>
    public struct Offsets {
      public int Left;
      public int Top;
      public int Right;
      public int Bottom;

      public Offsets(int left, int top, int right, int bottom) {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
      }
    }

    private const int WM_NCCALCSIZE = 0x0083;
    private const int WM_NCHITTEST = 0x0084;
    private const int WM_NCPAINT = 0x0085;
    private const int WM_NCMOUSEMOVE = 0x00A0;
    private const int WM_NCMBUTTONDBLCLK = 0x00A9;
    private const int WM_MOUSEMOVE = 0x0200;

    private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;
    private static readonly Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");

    private readonly Control control;
    private Offsets userOffsets;

    /// <summary>
    /// Paints the frame. The graphics origin is the frame's top-left corner, the client area
    /// starts at (Left, Top) and drawing is clipped to the frame.
    /// </summary>
    public event Action<Graphics> OnNonClientPaint;

    public NonClientHandler(int left, int top, int right, int bottom, Control control) {
      userOffsets = new Offsets(left, top, right, bottom);
      this.control = control;
    }

    /// <summary>
    /// A new frame makes the window compute its client area again.
    /// </summary>
    public Offsets UserOffsets {
      get { return userOffsets; }
      set {
        userOffsets = value;

        if (!control.IsHandleCreated)
          return;

        if (isMono)
          CallXplatUI("RequestNCRecalc", control.Handle);
        else
          User32.SetWindowPos(control.Handle, IntPtr.Zero, 0, 0, 0, 0,
            User32.SetWindowPosFlags.DrawFrame | User32.SetWindowPosFlags.NoMove | User32.SetWindowPosFlags.NoSize |
            User32.SetWindowPosFlags.NoZOrder | User32.SetWindowPosFlags.NoActivate);
      }
    }

    /// <summary>
    /// Asks for the frame to be painted again.
    /// </summary>
    public void Invalidate() {
      if (!control.IsHandleCreated)
        return;

      if (isMono)
        CallXplatUI("InvalidateNC", control.Handle);
      else
        User32.RedrawWindow(control.Handle, IntPtr.Zero, IntPtr.Zero, User32.RedrawWindowFlags.Frame | User32.RedrawWindowFlags.Invalidate);
    }

    /// <summary>
    /// Turns mouse messages in the frame into client messages. Returns true when the message is
    /// fully handled and the control's base must not see it; the frame handles none alone.
    /// </summary>
    public bool PreWndProc(ref Message m) {
      if (m.Msg >= WM_NCMOUSEMOVE && m.Msg <= WM_NCMBUTTONDBLCLK) {
        // Mono's WM_NCMOUSEMOVE repeats the pointer's last position inside the control, so the
        // pointer itself is asked where it is.
        Point point = control.PointToClient(isMono && m.Msg == WM_NCMOUSEMOVE ? Control.MousePosition : PointFromLParam(m.LParam));
        if (IsInFrame(point)) {
          // WM_NCMOUSEMOVE..WM_NCMBUTTONDBLCLK map one to one onto WM_MOUSEMOVE..WM_MBUTTONDBLCLK.
          m.Msg = m.Msg - WM_NCMOUSEMOVE + WM_MOUSEMOVE;
          m.LParam = (IntPtr)((point.Y << 16) | (point.X & 0xFFFF));
          if (!isMono)
            m.WParam = IntPtr.Zero; // Win32 puts the hit-test code there.
        }
      }

      return false;
    }

    public void PostWndProc(ref Message m) {
      switch (m.Msg) {
        case WM_NCCALCSIZE:
          // Both forms of lParam start with the proposed window rectangle (rgrc[0]), which
          // becomes the client rectangle. lppos is a pointer, so nothing past rgrc[0] is touched.
          if (m.LParam != IntPtr.Zero) {
            var rect = (User32.Rect)Marshal.PtrToStructure(m.LParam, typeof(User32.Rect));
            rect.Left += userOffsets.Left;
            rect.Top += userOffsets.Top;
            rect.Right = Math.Max(rect.Left, rect.Right - userOffsets.Right);
            rect.Bottom = Math.Max(rect.Top, rect.Bottom - userOffsets.Bottom);
            Marshal.StructureToPtr(rect, m.LParam, false);
          }
          break;

        case WM_NCHITTEST:
          if (IsInFrame(control.PointToClient(PointFromLParam(m.LParam))))
            m.Result = (IntPtr)HitTestResult.Client;
          break;

        case WM_NCPAINT:
          Paint(ref m);
          break;
      }
    }

    /// <summary>
    /// True for a client point in the frame, outside the client area.
    /// </summary>
    private bool IsInFrame(Point point) {
      Size client = control.ClientSize;

      if (point.X >= 0 && point.Y >= 0 && point.X < client.Width && point.Y < client.Height)
        return false;

      return point.X >= -userOffsets.Left && point.Y >= -userOffsets.Top &&
        point.X < client.Width + userOffsets.Right && point.Y < client.Height + userOffsets.Bottom;
    }

    private void Paint(ref Message m) {
      var handler = OnNonClientPaint;
      if (handler == null)
        return;

      IntPtr hdc = IntPtr.Zero;
      PaintEventArgs paintEvent = null;
      Graphics g;
      Point windowOrigin;
      object[] args = null;

      if (isMono) {
        // The driver's non-client paint event draws on the whole window, border included.
        args = new object[] { m, control.Handle, false };
        paintEvent = (PaintEventArgs)CallXplatUI("PaintEventStart", args);
        if (paintEvent == null)
          return;

        g = paintEvent.Graphics;
        windowOrigin = control.Parent == null ? control.Location : control.Parent.PointToScreen(control.Location);
      }
      else {
        hdc = User32.GetWindowDC(control.Handle);
        if (hdc == IntPtr.Zero)
          return;

        g = Graphics.FromHdc(hdc);
        User32.Rect windowRect;
        User32.GetWindowRect(control.Handle, out windowRect);
        windowOrigin = new Point(windowRect.Left, windowRect.Top);
      }

      try {
        Point clientOrigin = control.PointToScreen(Point.Empty);
        Size client = control.ClientSize;
        var frame = new Rectangle(clientOrigin.X - windowOrigin.X - userOffsets.Left, clientOrigin.Y - windowOrigin.Y - userOffsets.Top,
          client.Width + userOffsets.Left + userOffsets.Right, client.Height + userOffsets.Top + userOffsets.Bottom);

        using (var clip = new Region(frame)) {
          clip.Exclude(new Rectangle(frame.X + userOffsets.Left, frame.Y + userOffsets.Top, client.Width, client.Height));
          g.Clip = clip;
        }

        g.TranslateTransform(frame.X, frame.Y);
        handler(g);
      }
      finally {
        if (isMono) {
          CallXplatUI("PaintEventEnd", args[0], control.Handle, false, paintEvent);
        }
        else {
          g.Dispose();
          User32.ReleaseDC(control.Handle, hdc);
        }
      }
    }

    private static Point PointFromLParam(IntPtr lParam) {
      int value = (int)lParam.ToInt64();
      return new Point((short)(value & 0xFFFF), (short)((value >> 16) & 0xFFFF));
    }

    private static object CallXplatUI(string name, params object[] args) {
      foreach (MethodInfo method in xplatUI.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) {
        if (method.Name == name && method.GetParameters().Length == args.Length)
          return method.Invoke(null, args);
      }

      return null;
    }
  }
}
