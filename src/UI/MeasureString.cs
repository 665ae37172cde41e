/*
 * Measures the pixels that text actually inks, rather than its layout box, by drawing it black on
 * a white bitmap and looking for non-white pixels. Measure draws the text and enlarges the bitmap
 * while ink touches its edges. It then calls Scan and caches the result in a static table keyed on
 * every input.
 */
using System.Windows.Forms.VisualStyles;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Quarelix.Core.Utils;

namespace Quarelix.Core.UI
{
    public static class MeasureString
    {
        /// <summary>
        /// Static cache shared by every caller, mapping a MultiKey to the measured Rectangle.
        /// </summary>
        static Hashtable ht = new Hashtable();

        /// <summary>
        /// Returns the tight box of the drawn ink pixels, relative to the drawing origin. Results
        /// are cached by text, rendering hint, font, draw method, flags and supplied rectangle.
        /// </summary>
        public static Rectangle Measure(string text, Graphics graphics, Font font, DrawMethod drawMethod = DrawMethod.Graphics, TextFormatFlags textFormatFlags = TextFormatFlags.Default, Rectangle? rect = null)
        {
            if (string.IsNullOrEmpty(text)) return Rectangle.Empty;

            // The key uses the rect as passed, before its location is moved to the origin below.
            MultiKey mk = new MultiKey(text, graphics.TextRenderingHint, font, drawMethod, textFormatFlags, rect);
            var o = ht[mk];
            if (o != null) return (Rectangle)o;

            Size size = Size.Empty;
            // A supplied rectangle fixes the bitmap size and is moved to (0,0). Otherwise the size
            // comes from the chosen method's own text measurement.
            if (rect != null)
            {
                Rectangle r = rect.Value;
                size = r.Size;
                r.Location = Point.Empty;
                rect = r;
            }
            else size = drawMethod == DrawMethod.Graphics ? Size.Ceiling(graphics.MeasureString(text, font)) : TextRenderer.MeasureText(graphics, text, font, Size.Empty, textFormatFlags);

            // bail out on 0
            if (size.Width == 0 || size.Height == 0) return Rectangle.Empty;

            Bitmap bitmap = null;
            Graphics bg = null;
            // r2 is where text is drawn inside the bitmap. Its X and Y hold the padding added on
            // the left and top.
            Rectangle r2 = rect != null ? rect.Value : new Rectangle(Point.Empty, size);
            int loopCount = 0;

            // At most 10 passes. Each pass redraws on a new white bitmap and checks the border
            // rows and columns. Each edge that ink touches grows by 10 pixels. For the top and
            // left edges, the draw origin also moves by 10. For example, ink on the left edge of a
            // 50x20 box turns r2 into (10,0,60,20).
            while (loopCount++ < 10)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bg.Dispose();
                }
                bitmap = new Bitmap(r2.Width, r2.Height, graphics);
                bg = Graphics.FromImage(bitmap);
                bg.TextRenderingHint = graphics.TextRenderingHint;
                bg.SmoothingMode = graphics.SmoothingMode;
                bg.Clear(Color.White);

                if (drawMethod == DrawMethod.Graphics)
                {
                    bg.DrawString(text, font, Brushes.Black, r2.X, r2.Y);
                }
                else
                {
                    TextRenderer.DrawText(bg, text, font, r2, Color.Black, Color.White, textFormatFlags);
                    break; // can't figure this out for other methods: we're just going to trust them
                }

                bool moreTop = false;
                bool moreLeft = false;
                bool moreBottom = false;
                bool moreRight = false;

                int width = r2.Width;
                int height = r2.Height;
                int x;

                // Checks the top and bottom rows first, and stops early once both are marked.
                int y = 0;
                for (x = 0; x < width; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255) moreTop = true;

                    c = bitmap.GetPixel(x, height - 1);
                    if (c.R != 255 || c.G != 255 || c.B != 255) moreBottom = true;

                    if (moreTop && moreBottom) break;
                }

                x = 0;
                for (y = 0; y < height; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255) moreLeft = true;

                    c = bitmap.GetPixel(width - 1, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255) moreRight = true;

                    if (moreLeft && moreRight) break;
                }

                // No ink on any edge means the whole drawing fits in the bitmap.
                if (!moreTop && !moreLeft && !moreBottom && !moreRight)
                {
                    break;
                }

                if (moreTop)
                {
                    r2.Height += 10;
                    r2.Y += 10;
                }
                if (moreBottom) r2.Height += 10;
                if (moreLeft)
                {
                    r2.Width += 10;
                    r2.X += 10;
                }
                if (moreRight) r2.Width += 10;
            }

            // The last bitmap is scanned even if all 10 passes ended with ink still touching an
            // edge.
            Rectangle r3 = Scan(bitmap);

            // Subtracting the padding makes the box relative to the drawing origin. With r2.X = 10
            // and ink starting at column 8, X becomes -2, so the ink starts 2 pixels left of the
            // origin.
            r3.X -= r2.X;
            r3.Y -= r2.Y;

            bg.Dispose();
            bitmap.Dispose();

            ht[mk] = r3;

            return r3;
        }

        /// <summary>
        /// Finds the bounding box of pixels whose RGB is not pure white, ignoring alpha. The search
        /// covers the area from (0,0) to maxWidth by maxHeight, or the whole bitmap when these are
        /// null. The leftmost and rightmost inked columns are found first, then top and bottom are
        /// searched only between them. An all-white area gives Rectangle.Empty.
        /// </summary>
        public static Rectangle Scan(Bitmap bitmap, int? maxWidth = null, int? maxHeight = null)
        {
            int top = -1;
            int bottom = -1;
            int left = -1;
            int right = -1;

            int width = maxWidth != null ? maxWidth.Value : (int)bitmap.Width;
            int height = maxHeight != null ? maxHeight.Value : (int)bitmap.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255)
                    {
                        left = x;
                        break;
                    }
                }
                if (left >= 0) break;
            }

            if (left == -1) return Rectangle.Empty;

            for (int x = width - 1; x >= 0; x--)
            {
                for (int y = 0; y < height; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255)
                    {
                        right = x;
                        break;
                    }
                }
                if (right >= 0) break;
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = left; x <= right; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255)
                    {
                        top = y;
                        break;
                    }
                }
                if (top >= 0) break;
            }

            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = left; x <= right; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 255 || c.G != 255 || c.B != 255)
                    {
                        bottom = y;
                        break;
                    }
                }
                if (bottom >= 0) break;
            }

            // The bounds are inclusive, hence the +1: ink in columns 3 through 7 gives a width of
            // 5.
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }
    }
}
