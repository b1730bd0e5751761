using System;
using System.Drawing;
using System.Windows.Forms;

namespace Startup
{
	/// <summary>
	/// Base of the custom hint windows (BalloonTip, TrayIcon): a borderless topmost popup that does
	/// not take focus and paints itself through OnPaint(Graphics, Size). The subclass tells where it
	/// goes and how big it is in PositionAt.
	/// </summary>
	public class ToolTipBase : Form
	{
		public ToolTipBase(IntPtr parent)
		{
			_parent = parent;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = SystemColors.Info;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			CreateHandle();
		}

		public Color BackgroundColor
		{
			get { return BackColor; }
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// WS_EX_TOPMOST | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE
				cp.ExStyle |= 0x00000008 | 0x00000080 | 0x08000000;
				if (_parent != IntPtr.Zero)
					cp.Parent = _parent;
				return cp;
			}
		}

		protected virtual void OnPaint(Graphics g, Size size)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			OnPaint(e.Graphics, ClientSize);
		}

		/// <summary>
		/// Gets the anchor point, returns the window's place in it and its size.
		/// </summary>
		protected virtual void PositionAt(ref Point location, out Size size)
		{
			size = Size;
		}

		/// <summary>
		/// Shows the window at the place PositionAt gives for the point.
		/// </summary>
		public void ShowAt(Point p)
		{
			Size size;
			PositionAt(ref p, out size);
			SetPosition(p.X, p.Y, size.Width, size.Height);
		}

		/// <summary>
		/// Moves the window to the place PositionAt gives for the point, shown or not.
		/// </summary>
		public void MoveTo(Point p)
		{
			Size size;
			PositionAt(ref p, out size);
			Bounds = new Rectangle(p, size);
		}

		/// <summary>
		/// Moves and sizes the window, then shows it without activating it.
		/// </summary>
		public void SetPosition(int x, int y, int width, int height)
		{
			Bounds = new Rectangle(x, y, width, height);
			if (!Visible)
				Show();
		}

		public void Redraw()
		{
			Invalidate();
			Update();
		}

		/// <summary>
		/// Closes the window for good; a new one is made for the next hint.
		/// </summary>
		public new void DestroyHandle()
		{
			Dispose();
		}

		readonly IntPtr _parent;
	}
}
