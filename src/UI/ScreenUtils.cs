using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Quarelix.Core.UI
{
    /// <summary>Utility methods related to displaying a rectangle on a screen.</summary>
    public static class ScreenUtils
    {
        /// <summary>Tries to 'fit' a rectangle on a screen, giving preference to what's needed by programs like image editors, 
        /// and compromising on behavior of dialog boxes.</summary>
        /// <param name="x">The original X value of the rectangle.</param>
        /// <param name="y">The original Y value of the rectangle.</param>
        /// <param name="w">The width value of the rectangle.</param>
        /// <param name="h">The height value of the rectangle.</param>
        /// <returns>A point, which is the zero point unless the rectangle needs to be moved to fit on the screen.</returns>
        public static Point FitOnScreen(int x, int y, int w, int h)
        {
            // Candidate offsets: zero first, then for each screen the shifts that line up each
            // edge of the rectangle with that screen's working area, alone and combined.
            List<Point> p = new List<Point>();
            p.Add(new Point(0, 0));
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle r = screen.WorkingArea;
                int dy1 = r.Y - y;
                int dy2 = r.Y + r.Height - (y + h);
                int dx1 = r.X - x;
                int dx2 = r.X + r.Width - (x + w);
                p.Add(new Point(dx1, 0));
                p.Add(new Point(dx2, 0));
                p.Add(new Point(0, dy1));
                p.Add(new Point(0, dy2));
                p.Add(new Point(dx1, dy1));
                p.Add(new Point(dx1, dy2));
                p.Add(new Point(dx2, dy1));
                p.Add(new Point(dx2, dy2));
            }
            // Chooses the candidate with the smallest Manhattan shift that puts all four corners
            // on a single screen; ties keep the earlier candidate, so zero wins when no move is
            // needed.
            int minDistance = int.MaxValue;
            int minCorners = 0;
            Point point = p[0];
            foreach (Point pp in p)
            {
                int x0 = x + pp.X;
                int y0 = y + pp.Y;

                int x1 = x0 + w;
                int y1 = y0;

                int x2 = x1;
                int y2 = y0 + h;

                int x3 = x0;
                int y3 = y2;

                bool b0, b1, b2, b3;
                b0 = b1 = b2 = b3 = false;
                int found = 0;
                foreach (Screen screen in Screen.AllScreens)
                {
                    bool c0, c1, c2, c3;
                    c0 = c1 = c2 = c3 = false;
                    Rectangle r = screen.WorkingArea;

                    // The edges count as inside, so a rectangle exactly the size of the working
                    // area still fits.
                    if (x0 >= r.X && x0 <= r.X + r.Width && y0 >= r.Y && y0 <= r.Y + r.Height)
                        c0 = b0 = true;

                    if (x1 >= r.X && x1 <= r.X + r.Width && y1 >= r.Y && y1 <= r.Y + r.Height)
                        c1 = b1 = true;

                    if (x2 >= r.X && x2 <= r.X + r.Width && y2 >= r.Y && y2 <= r.Y + r.Height)
                        c2 = b2 = true;

                    if (x3 >= r.X && x3 <= r.X + r.Width && y3 >= r.Y && y3 <= r.Y + r.Height)
                        c3 = b3 = true;

                    // We've got to have all 4 corners on one screen to get a hit
                    if (c0 && c1 && c2 && c3)
                    {
                        found = 1;
                        break;
                    }
                }
                int corners = 0;
                if (b0) corners++;
                if (b1) corners++;
                if (b2) corners++;
                if (b3) corners++;
                int d = Math.Abs(pp.X) + Math.Abs(pp.Y);
                if (found == 1 && d < minDistance)
                {
                    minCorners = corners;
                    point = pp;
                    minDistance = d;
                }
            }
            // If no candidate fits on any one screen, the zero point is returned and the rectangle
            // stays where it is.
            return point;
        }

        /// <summary>
        /// True when at least the threshold fraction of the area lies on screens, summed over all
        /// of them. Uses full bounds, not working areas. A zero-area rectangle divides by zero,
        /// which gives NaN or infinity rather than an exception.
        /// </summary>
        public static bool IsOnScreen(Rectangle r, double threshold = 0.60)
        {
            int overlap = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle bounds = screen.Bounds;
                Rectangle intersection = Rectangle.Intersect(bounds, r);
                int o = intersection.Width * intersection.Height;
                overlap += o;
            }
            double ratio = (overlap * 1d) / (r.Width * r.Height);
            return ratio >= threshold;
        }

        /// <summary>
        /// Falls back to the primary screen when the rectangle touches no screen; on equal overlap
        /// the first screen found wins.
        /// </summary>
        public static Screen MostOverlap(Rectangle r)
        {
            Screen max = Screen.PrimaryScreen;
            int maxOverlap = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle bounds = screen.Bounds;
                Rectangle intersection = Rectangle.Intersect(bounds, r);
                int overlap = intersection.Width * intersection.Height;

                if (overlap > maxOverlap)
                {
                    maxOverlap = overlap;
                    max = screen;
                }
            }
            return max;
        }
    }
}
