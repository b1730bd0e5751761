/*
 * Spatial lookup over a list of Snappable items, each exposing Bounds and an Enabled flag.
 * Starting from a point or from one item, it finds the closest enabled item lying in a given
 * direction, and it can also hit-test a point. Callers fill Items directly, and list order settles
 * ties that the distance rules leave open, with the earlier item winning. Every search ignores
 * disabled items and returns null when no candidate qualifies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Startup
{
    public class SnapFinder
    {
        public List<Snappable> Items
        {
            get { return _entries; }
        }

        /// <summary>
        /// Each case keeps only items that straddle p on the cross axis (edges inclusive), do not
        /// contain p, and start strictly beyond p in the search direction; it then takes the
        /// smallest gap.
        /// </summary>
        public Snappable FindNearestFromPoint(Point p, SnapDirection direction)
        {
            Snappable ret = null;
            // best starts at 0 but is only compared once ret is set, so the first candidate is
            // always taken.
            int best = 0;
            switch (direction)
            {
                case SnapDirection.Down:
                    foreach (Snappable entry in _entries)
                    {
                        if (!entry.Enabled)
                            continue;
                        Rectangle r = entry.Bounds;
                        if (r.Contains(p))
                            continue;
                        if (r.Left > p.X || r.Right < p.X)
                            continue;
                        // Example: for p = (50, 10), items spanning x = 50 with Top 30 and Top 15
                        // give gaps 20 and 5, so the second wins. An item whose Top equals p.Y
                        // gives 0 and is skipped.
                        int dist = r.Top - p.Y;
                        if (dist <= 0)
                            continue;
                        if (ret == null || dist < best)
                        {
                                best = dist;
                                ret = entry;
                        }
                    }
                    break;
                case SnapDirection.Up:
                    foreach (Snappable entry in _entries)
                    {
                        if (!entry.Enabled)
                            continue;
                        Rectangle r = entry.Bounds;
                        if (r.Contains(p))
                            continue;
                        if (r.Left > p.X || r.Right < p.X)
                            continue;
                        // Rectangle.Bottom is Y + Height, one past the last row. An item whose
                        // Bottom equals p.Y, meaning its last row is directly above p, therefore
                        // gives 0 and is skipped.
                        int dist = p.Y - r.Bottom;
                        if (dist <= 0)
                            continue;
                        if (ret == null || dist < best)
                        {
                            best = dist;
                            ret = entry;
                        }
                    }
                    break;
                case SnapDirection.Right:
                    foreach (Snappable entry in _entries)
                    {
                        if (!entry.Enabled)
                            continue;
                        Rectangle r = entry.Bounds;
                        if (r.Contains(p))
                            continue;
                        // Right and Left test rows instead of columns; Top and Bottom are both
                        // inclusive here.
                        if (r.Top > p.Y || r.Bottom < p.Y)
                            continue;
                        int dist = r.Left - p.X;
                        if (dist <= 0)
                            continue;
                        if (ret == null || dist < best)
                        {
                            best = dist;
                            ret = entry;
                        }
                    }
                    break;
                case SnapDirection.Left:
                    foreach (Snappable entry in _entries)
                    {
                        if (!entry.Enabled)
                            continue;
                        Rectangle r = entry.Bounds;
                        if (r.Contains(p))
                            continue;
                        if (r.Top > p.Y || r.Bottom < p.Y)
                            continue;
                        int dist = p.X - r.Right;
                        if (dist <= 0)
                            continue;
                        if (ret == null || dist < best)
                        {
                            best = dist;
                            ret = entry;
                        }
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Возвращает ближайший в указанном направлении элемент относительно указанного
        /// </summary>
        /// <param name="entry">Элемент, относительно которого ищется ближайший</param>
        /// <param name="direction">Направление поиска</param>
        /// <returns>ближайший в указанном направлении элемент</returns>
        public Snappable FindNeighbor(Snappable entry, SnapDirection direction)
        {
            Snappable ret = null;
            // Ties on distance are broken by bestCenterOffset, the absolute gap between the two
            // centers on the cross axis.
            int best = 0, bestCenterOffset = 0;

            Rectangle entRect = entry.Bounds;
            // Centers use integer division, so a width of 5 puts the center 2 px from the left
            // edge.
            Point entCenter = new Point(entRect.X + entRect.Width/2, entRect.Y + entRect.Height/2);

            switch (direction)
            {
                case SnapDirection.Left:
                    foreach (Snappable ent in _entries)
                    {
                        if (!ent.Enabled)
                            continue;
                        // The reference item is skipped by ==; it need not be enabled or even be
                        // in the list.
                        if (ent == entry)
                            continue;
                        Rectangle r = ent.Bounds;
                        // A candidate must overlap entry's vertical span, and touching edges count
                        // as overlap.
                        if (r.Top > entRect.Bottom || r.Bottom < entRect.Top)
                            continue;

                        int dist = entRect.Left - r.Right; // Should be positive
                        int centerOffset = r.Y + r.Height/2 - entCenter.Y;
                        if (centerOffset < 0) centerOffset = -centerOffset;

                        // Only positive gaps count, so candidates that touch or overlap entry
                        // along the search axis are never returned.
                        if (dist > 0)
                            if (ret == null || dist < best || (dist == best && centerOffset < bestCenterOffset))
                            {
                                best = dist;
                                bestCenterOffset = centerOffset;
                                ret = ent;
                            }
                    }
                    break;
                case SnapDirection.Right:
                    foreach (Snappable ent in _entries)
                    {
                        if (!ent.Enabled)
                            continue;
                        if (ent == entry)
                            continue;
                        Rectangle r = ent.Bounds;
                        if (r.Top > entRect.Bottom || r.Bottom < entRect.Top)
                            continue;

                        int dist = r.Left - entRect.Right; // Should be positive
                        int centerOffset = r.Y + r.Height / 2 - entCenter.Y;
                        if (centerOffset < 0) centerOffset = -centerOffset;

                        if (dist > 0)
                            if (ret == null || dist < best || (dist == best && centerOffset < bestCenterOffset))
                            {
                                best = dist;
                                bestCenterOffset = centerOffset;
                                ret = ent;
                            }
                    }
                    break;
                case SnapDirection.Up:
                    foreach (Snappable ent in _entries)
                    {
                        if (!ent.Enabled)
                            continue;
                        if (ent == entry)
                            continue;
                        Rectangle r = ent.Bounds;
                        if (r.Left > entRect.Right || r.Right < entRect.Left)
                            continue;

                        int dist = entRect.Y - r.Bottom; // Should be positive
                        int centerOffset = r.X + r.Width / 2 - entCenter.X;
                        if (centerOffset < 0) centerOffset = -centerOffset;

                        if (dist > 0)
                            if (ret == null || dist < best || (dist == best && centerOffset < bestCenterOffset))
                            {
                                best = dist;
                                bestCenterOffset = centerOffset;
                                ret = ent;
                            }
                    }
                    break;
                case SnapDirection.Down:
                    foreach (Snappable ent in _entries)
                    {
                        if (!ent.Enabled)
                            continue;
                        if (ent == entry)
                            continue;
                        Rectangle r = ent.Bounds;
                        if (r.Left > entRect.Right || r.Right < entRect.Left)
                            continue;

                        // Example: entry (0, 0, 100, 20) has center x 50. Candidates (0, 40, 40,
                        // 10) and (50, 40, 20, 10) both have gap 40 - 20 = 20, with center offsets
                        // 30 and 10, so the second wins.
                        int dist = r.Top - entRect.Bottom; // Should be positive
                        int centerOffset = r.X + r.Width / 2 - entCenter.X;
                        if (centerOffset < 0) centerOffset = -centerOffset;

                        if (dist > 0)
                            if (ret == null || dist < best || (dist == best && centerOffset < bestCenterOffset))
                            {
                                best = dist;
                                bestCenterOffset = centerOffset;
                                ret = ent;
                            }
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Directions follow screen coordinates: Up means smaller Y and Down means larger Y.
        /// </summary>
        public enum SnapDirection
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3
        }

        /// <summary>
        /// Returns the first enabled item in list order whose Bounds contain p, so earlier items
        /// win where bounds overlap; Contains excludes the Right and Bottom edges.
        /// </summary>
        public Snappable FindItemAt(Point p)
        {
            foreach (Snappable ent in _entries)
                if (ent.Enabled)
                    if (ent.Bounds.Contains(p))
                        return ent;
            return null;
        }

        /// <summary>
        /// Exposed as is through Items, and the searches read it directly, so changes made by
        /// callers take effect on the next call.
        /// </summary>
        private readonly List<Snappable> _entries = new List<Snappable>();
    }
}
