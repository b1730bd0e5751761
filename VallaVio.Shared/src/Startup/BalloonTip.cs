using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Startup
{
	/// <summary>
	/// Popup hint drawn in its own window. Nothing is shown until OwnerForm is set. The window is
	/// created on the first Show and destroyed in Dispose.
	/// </summary>
	public class BalloonTip : Component
	{
		/// <summary>
		///   Occurs when size of element in tooltip needed
		/// </summary>
		public event EventHandler<HintMeasureEventArgs> NeedSize
		{
			// Handlers are stored in the component's Events list under a static key, so each
			// instance keeps its own subscribers.
			add { Events.AddHandler(NeedElementSizeEvent, value); }
			remove { Events.RemoveHandler(NeedElementSizeEvent, value); }
		}

		/// <summary>
		///   Occurs when element in tooltip needs to be painted
		/// </summary>
		public event EventHandler<HintPaintEventArgs> PaintElement
		{
			add { Events.AddHandler(PaintElementEvent, value); }
			remove { Events.RemoveHandler(PaintElementEvent, value); }
		}

		/// <summary>
		///   Initializes a new instance of <see cref = "BalloonTip" /> and adds it to <paramref name = "container" />
		/// </summary>
		/// <param name = "container">The container this tooltip has to be added to</param>
		/// <filterpriority>2</filterpriority>
		public BalloonTip(IContainer container) : this()
		{
			// Joining the container makes the container dispose this tooltip along with its other
			// components.
			container.Add(this);
		}

		/// <summary>
		///   Initializes a new instance of <see cref = "BalloonTip" />
		/// </summary>
		public BalloonTip()
		{
			InitRenderer();
		}

		/// <summary>
		/// Recreates visual renderer if visual stylers are supported
		/// </summary>
		public void InitRenderer()
		{
			// Recreate renderer if needed
			if (VisualStyleRenderer.IsSupported
			&& VisualStyleRenderer.IsElementDefined(VisualStyleElement.ToolTip.Standard.Normal))
			{
				_renderer = new VisualStyleRenderer(VisualStyleElement.ToolTip.Standard.Normal);
			}
			else
			{
				// Without a renderer, measuring and painting fall back to GDI+ text with the
				// default system font and the Info colors.
				_renderer = null;
			}
		}

		[Description("Owner form")]
		public Form OwnerForm
		{
			get { return _ownerForm; }
			set { _ownerForm = value; }
		}

		[Browsable(false), ReadOnly(true)]
		public bool IsShown
		{
			get { return _tooltipVisible; }
		}

		public void Show(Point location, bool showInTop = false)
		{
			// Show and Hide do nothing while OwnerForm is null.
			if (_ownerForm == null)
				return;

			// The window is created lazily, and MeasureContent needs its handle, so this must run
			// before NeedPosition.
			if (_tooltip == null)
				_tooltip = new TipWindow(IntPtr.Zero, this);

			Size size;
			NeedPosition(ref location, out size, showInTop);

			_tooltip.SetPosition(location.X, location.Y, size.Width, size.Height);
			// Only a tip that is already visible gets an explicit redraw. IsShown tracks the Show
			// and Hide calls and nothing else.
			if (_tooltipVisible)
				_tooltip.Redraw();
			_tooltipVisible = true;
		}

		public void Show(Rectangle bounds)
		{
			if (_ownerForm == null)
				return;

			if (_tooltip == null)
				_tooltip = new TipWindow(IntPtr.Zero, this);

			NeedPosition(ref bounds);

			_tooltip.SetPosition(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			if (_tooltipVisible)
				_tooltip.Redraw();
			_tooltipVisible = true;
		}

		[Description("Text of the hint")]
		public string HintText
		{
			get { return _text; }
			set { _text = value; }
		}

		[Description("Padding between hint shape and the text inside")]
		public Padding HintPadding
		{
			get { return _padding; }
			set { _padding = value; }
		}

		public void Hide()
		{
			if (_ownerForm == null || _tooltip == null)
				return;
			_tooltip.Hide();
			_tooltipVisible = false;
		}

		/// <summary>
		///   Called when a tooltip is painting
		/// </summary>
		/// <param name = "g">A context of paint operation</param>
		/// <param name = "size">Size of a tooltip</param>
		protected virtual void OnPaint(Graphics g, Size size)
		{
			// Fill up the tooltip first
			using (Brush b = new SolidBrush(_tooltip.BackgroundColor))
				g.FillRectangle(b, 0, 0, size.Width, size.Height);

			// Check if PaintElement caller is attached in host
			var h = (EventHandler<HintPaintEventArgs>)Events[PaintElementEvent];
			if (h != null)
			{
				// An attached PaintElement handler replaces all default drawing after the
				// background fill.
				h(this, new HintPaintEventArgs(g, size, _renderer));
				return;
			}

			if (_renderer == null)
			{
				// Fill surface color if no renderer
				using (Brush b = new SolidBrush(SystemColors.Info))
					g.FillRectangle(b, new Rectangle(Point.Empty, size));

				using (Brush b = new SolidBrush(SystemColors.InfoText))
					g.DrawString(_text, SystemFonts.DefaultFont, b, new RectangleF(_padding.Left, _padding.Top, size.Width - _padding.Right, size.Height - _padding.Bottom), StringFormat.GenericTypographic);

				return;
			}

			_renderer.DrawBackground(g, new Rectangle(Point.Empty, size));
			_renderer.DrawText(g,
			                  new Rectangle(_padding.Left, _padding.Top, size.Width - _padding.Right, size.Height - _padding.Bottom),
			                  _text,
			                  false,
			                  TextFormatFlags.TextBoxControl);
		}

		/// <summary>
		///   Called when a tooltip need its position and size
		/// </summary>
		private void NeedPosition(ref Point location, out Size size, bool showInTop)
		{
			// Determine the size of element
			size = MeasureContent();

			// Consider the padding
			size.Width += _padding.Left + _padding.Right;
			// This is the measured text plus padding. With the default Padding(2), a 100 x 14 text
			// becomes 104 x 18.
			size.Height += _padding.Top + _padding.Bottom;

			// Get the area
			Rectangle inside = GetWorkingArea(location);
			// With showInTop set, the tip starts 16 pixels below the given point.
			Point newLoc = new Point(location.X, location.Y + (showInTop ? 16 : 0));

			// A tip that would cross the working area's right edge flips so that its right edge
			// ends at the point. Example: right edge 1920, point X 1800 and width 200 give 2000,
			// so X becomes 1600.
			if (newLoc.X + size.Width > inside.Right) // if outside the right border
			{
				newLoc.X = location.X - size.Width; // go left
				if (newLoc.X < inside.X && newLoc.X + size.Width > inside.Right) // if outside the left border
					newLoc.X = inside.Right - size.Width; // go left
			}

			// Same flip vertically. The bottom edge ends at the original point's Y, without the
			// 16-pixel shift.
			if (newLoc.Y + size.Height > inside.Bottom) // if outside the bottom border
			{
				newLoc.Y = location.Y - size.Height; // go up
				if (newLoc.Y < inside.Y && newLoc.Y + size.Height > inside.Bottom) // if outside the top border
					newLoc.Y = inside.Bottom - size.Height; // go down
			}

			location = newLoc;
		}

		private void NeedPosition(ref Rectangle bounds)
		{
			// Determine the size of element
			Size size = MeasureContent();

			// Consider the padding
			size.Width += _padding.Left + _padding.Right;
			size.Height += _padding.Top + _padding.Bottom;

			// Get the area
			Rectangle inside = GetWorkingArea(bounds.Location);
			// The default spot is just right of the rectangle, top-aligned. Otherwise the tip
			// flips to end at the rectangle's left edge.
			Point newLoc = new Point(bounds.Right, bounds.Y);

			if (newLoc.X + size.Width > inside.Right) // if outside the right border
				newLoc.X = bounds.X - size.Width; // go left

			if (newLoc.Y + size.Height > inside.Bottom) // if outside the bottom border
			{
				newLoc.Y = bounds.Y - size.Height; // go up
				if (newLoc.Y < inside.Y && newLoc.Y + size.Height > inside.Bottom) // if outside the top border
					newLoc.Y = inside.Bottom - size.Height; // go down
			}

			// The caller's rectangle is replaced by the final location and the measured size.
			bounds = new Rectangle(newLoc, size);
		}

		/// <summary>
		/// This is the working area of the screen containing the point, which excludes the taskbar.
		/// Override it to supply another area.
		/// </summary>
		protected virtual Rectangle GetWorkingArea(Point location)
		{
			return Screen.GetWorkingArea(location);
		}

		/// <summary>
		///   Calculates size of rendered text changeable by handlers of NeedSize
		/// </summary>
		/// <returns>Calculated size</returns>
		protected virtual Size MeasureContent()
		{
			// This uses the tip window's handle, so it runs only after Show has created _tooltip.
			// The size excludes padding, which callers add.
			Size size;

			// Defalt calculation
			using (Graphics g = Graphics.FromHwnd(_tooltip.Handle))
				if (_renderer != null)
					size = _renderer.GetTextExtent(g, _text, TextFormatFlags.TextBoxControl).Size;
				else
				{
					SizeF sf = g.MeasureString(_text, SystemFonts.DefaultFont, 0, StringFormat.GenericTypographic);
					size = new Size((int)sf.Width, (int)sf.Height);
				}

			// Check if NeedSize caller is attached in host
			var h = (EventHandler<HintMeasureEventArgs>)Events[NeedElementSizeEvent];
			if (h == null) // if not, return default calculation
				return size;

			// Else call them
			var e = new HintMeasureEventArgs(size, _renderer);
			// All NeedSize handlers share one args object, so the last Size assigned wins.
			h(this, e);

			return e.Size;
		}

		#region Nested type: TipWindow

		/// <summary>
		/// This window forwards painting and positioning back to the owning BalloonTip. Its own
		/// repositioning never applies the showInTop shift.
		/// </summary>
		private class TipWindow : ToolTipBase
		{
			private readonly BalloonTip _tooltip;

			public TipWindow(IntPtr callerControl, BalloonTip tooltip) : base(callerControl)
			{
				_tooltip = tooltip;
			}

			protected override void OnPaint(Graphics g, Size size)
			{
				_tooltip.OnPaint(g, size);
			}

			protected override void PositionAt(ref Point p, out Size s)
			{
				_tooltip.NeedPosition(ref p, out s, false);
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			// After this, the next Show creates a fresh window.
			if (_tooltip != null)
				_tooltip.DestroyHandle();
			_tooltip = null;
			base.Dispose(disposing);
		}

		#region Underlying elements

		private static readonly object NeedElementSizeEvent = new object();
		private static readonly object PaintElementEvent = new object();

		private Form _ownerForm;
		private TipWindow _tooltip;
		private bool _tooltipVisible;
		private string _text;
		private VisualStyleRenderer _renderer;
		private Padding _padding = new Padding(2);

		#endregion
	}
}
