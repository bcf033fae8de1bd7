/*
 * An axis-aligned rectangle built from two opposite corners, used to test whether a point falls
 * inside it.
 */
using System;
using System.Windows;

namespace ItemTest
{
    public class GraphicsRegion
    {
        double maxX = 0;
        double minX = 0;
        double maxY = 0;
        double minY = 0;

        /// <summary>
        /// The corners may come in any order, because min/max sorting normalizes them.
        /// </summary>
        public GraphicsRegion(double x1, double y1, double x2, double y2)
        {
            maxX = Math.Max(x1, x2);
            minX = Math.Min(x1, x2);
            maxY = Math.Max(y1, y2);
            minY = Math.Min(y1, y2);
        }

        /// <summary>
        /// The edges count as inside, so a point exactly on the boundary returns true.
        /// </summary>
        public bool IsWithinRegion(Point p)
        {
            return (p.X >= minX && p.X <= maxX && p.Y >= minY && p.Y <= maxY);
        }

        public override string ToString()
        {
            return string.Format("(min X: {0}, max X: {1}, min Y: {2}, max Y: {3})", minX, maxX, minY, maxY);
        }
    }
}
