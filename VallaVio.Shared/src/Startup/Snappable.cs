using System.Drawing;

namespace Startup
{
    /// <summary>
    /// An item SnapFinder searches among: only enabled items are found, by their bounds.
    /// </summary>
    public interface Snappable
    {
        bool Enabled { get; }

        Rectangle Bounds { get; }
    }
}
