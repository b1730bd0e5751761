/*
 * Event arguments that BalloonTip passes to its NeedSize and PaintElement handlers. One carries a
 * size that a handler may replace; the other carries the graphics surface, the tip's size and the
 * visual style renderer, which is null when visual styles are unavailable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Startup
{
	/// <summary>
	///   Arguments for NeedSize event
	/// </summary>
	public class HintMeasureEventArgs : EventArgs
	{
		/// <summary>
		/// constraint is the measured text size before padding; BalloonTip adds its padding to
		/// whatever Size holds after the handlers run.
		/// </summary>
		public HintMeasureEventArgs(Size constraint, VisualStyleRenderer renderer)
		{
			_size = constraint;
			_renderer = renderer;
		}

		public VisualStyleRenderer Renderer
		{
			get { return _renderer; }
		}

		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}

		Size _size;
		readonly VisualStyleRenderer _renderer;
	}

	/// <summary>
	///   Arguments for a PaintElement event
	/// </summary>
	public class HintPaintEventArgs : EventArgs
	{
		public HintPaintEventArgs(Graphics g, Size constraint, VisualStyleRenderer renderer)
		{
			_constraint = constraint;
			_renderer = renderer;
			_graphics = g;
		}

		public Size ContentSize
		{
			get { return _constraint; }
		}

		public Graphics Graphics
		{
		    get { return _graphics; }
		}

		public VisualStyleRenderer Renderer
		{
			get { return _renderer; }
		}

		/// <summary>
		///   Fills up the surface in tooltips default back color
		/// </summary>
		public void DrawDefaultBackground()
		{
			// Without a renderer, this falls back to a flat SystemColors.Info fill of the whole
			// tip area.
			if (_renderer == null)
				using (Brush b = new SolidBrush(SystemColors.Info))
					_graphics.FillRectangle(b, new Rectangle(Point.Empty, _constraint));
			else
				_renderer.DrawBackground(_graphics, new Rectangle(Point.Empty, _constraint));
		}

		/// <summary>
		///   Paints text with default text color, using renderer
		/// </summary>
		public void DrawText(string text)
		{
			// Needs a non-null Renderer, since it has no fallback like DrawDefaultBackground; the
			// text starts 4 px in from the top-left corner.
			_renderer.DrawText(_graphics,
			                   new Rectangle(4, 4, _constraint.Width - 4, _constraint.Height - 4),
			                   text,
			                   false,
			                   TextFormatFlags.TextBoxControl);
		}

		readonly Size _constraint;
	    readonly Graphics _graphics;
		readonly VisualStyleRenderer _renderer;
	}
}
