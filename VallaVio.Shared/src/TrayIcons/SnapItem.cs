/*
 * Plain Snappable record searched by SnapFinder: a rectangle, an Enabled flag that starts true,
 * and a caller-supplied tag fixed at construction, while Bounds stays writable.
 */
using System.Drawing;
using Startup;

namespace TrayIcons
{
    internal class SnapItem : Snappable
    {
        public SnapItem(Rectangle bounds, object tag)
        {
            _bounds = bounds;
            _tag = tag;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public object Tag
        {
            get { return _tag; }
        }

        private Rectangle _bounds;
        private object _tag;
        private bool _enabled = true;
    }
}
