/*
 * Renders a string into a bitmap, trims it to the smallest rectangle holding non-background
 * pixels, then applies an optional rotation or flip. A 1x1 scratch bitmap supplies a Graphics for
 * measuring, the text is drawn at the measured size, and four scans find the left, right, top and
 * bottom edges. Empty text, a zero measured size or a fully background image each yield a new 1x1
 * bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Quarelix.Core.UI
{
    public static class BitmapUtil
    {
        /// <summary>
        /// drawMethod picks both the measuring and the drawing API. antialias only decides whether
        /// the drawing surface copies the AntiAlias hint set on the measuring surface.
        /// </summary>
        public static Bitmap CreateIcon(string text, Font font, Color? foreColor = null, Color? backColor = null, DrawMethod drawMethod = DrawMethod.Graphics, bool antialias = true, RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new Bitmap(1, 1);
            }

            if (foreColor == null) foreColor = Color.Black;

            Bitmap bm = new Bitmap(1, 1);
            Graphics txtGfx = Graphics.FromImage(bm);
            txtGfx.TextRenderingHint = TextRenderingHint.AntiAlias;

            // MeasureString returns a SizeF, rounded up here, so a width of 41.3 becomes 42
            // pixels.
            Size textSize = drawMethod == DrawMethod.Graphics ? Size.Ceiling(txtGfx.MeasureString(text, font)) : TextRenderer.MeasureText(text, font);
            int width = textSize.Width;
            int height = textSize.Height;
            if (width == 0 || height == 0)
            {
                return new Bitmap(1, 1);
            }

            // Create the final image size
            Bitmap textImg = new Bitmap(width, height, txtGfx);
            bm.Dispose();

            Graphics gfx = Graphics.FromImage(textImg);
            if (antialias) gfx.TextRenderingHint = txtGfx.TextRenderingHint;

            // draw the text into the new image
            Color bkgd = Color.Empty;
            // With no backColor the bitmap is not cleared and bkgd stays Color.Empty, whose packed
            // value is 0, so pixels with all four channels zero count as background.
            if (drawMethod == DrawMethod.Graphics)
            {
                if (backColor != null)
                {
                    bkgd = backColor.Value;
                    gfx.Clear(bkgd);
                }
                using (SolidBrush brush = new SolidBrush(foreColor.Value))
                    gfx.DrawString(text, font, brush, 0, 0);
            }
            else
            {
                // if (backColor.A != 255) then GDI messes up the text - it becomes invalid
                bkgd = backColor != null ? backColor.Value : Color.White;
                // The background passed here, white by default, is the colour the scans below look
                // for.
                TextRenderer.DrawText(gfx, text, font, new Point(0, 0), foreColor.Value, bkgd);
            }

            // Pixels are packed the same way, so only an exact match on all four channels counts
            // as background; antialiased edge pixels count as text.
            int bkColor = bkgd.A << 24 | bkgd.R << 16 | bkgd.G << 8 | bkgd.B;
            int startX = -1;
            int endX = -1;
            int startY = -1;
            int endY = -1;
            // Columns are scanned left to right, and the first column holding a non-background
            // pixel gives startX.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Color color = textImg.GetPixel(i, j);
                    int rgb = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    if (rgb != bkColor)
                    {
                        startX = i;
                        break;
                    }
                }
                if (startX != -1)
                {
                    break;
                }
            }

            if (startX == -1)
            {
                textImg.Dispose();
                txtGfx.Dispose();
                gfx.Dispose();
                return new Bitmap(1, 1);
            }

            // Since startX was found, this scan from the right always finds endX, at least equal
            // to startX.
            for (int i = width - 1; i >= 0; i--)
            {
                for (int j = 0; j < height; j++)
                {
                    Color color = textImg.GetPixel(i, j);
                    int rgb = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    if (rgb != bkColor)
                    {
                        endX = i;
                        break;
                    }
                }
                if (endX != -1)
                {
                    break;
                }
            }

            // Rows are searched only within startX to endX, where a pixel is known to exist, so
            // startY and endY always get set.
            for (int j = 0; j < height; j++)
            {
                for (int i = startX; i <= endX; i++)
                {
                    Color color = textImg.GetPixel(i, j);
                    int rgb = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    if (rgb != bkColor)
                    {
                        startY = j;
                        break;
                    }
                }
                if (startY != -1)
                {
                    break;
                }
            }

            for (int j = height - 1; j >= 0; j--)
            {
                for (int i = startX; i <= endX; i++)
                {
                    Color color = textImg.GetPixel(i, j);
                    int rgb = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    if (rgb != bkColor)
                    {
                        endY = j;
                        break;
                    }
                }
                if (endY != -1)
                {
                    break;
                }
            }

            // Bounds are inclusive: startX 2 and endX 5 give width 4.
            Rectangle cropRect = new Rectangle(startX, startY, (endX - startX) + 1, (endY - startY) + 1);
            Bitmap cropped = textImg.Clone(cropRect, textImg.PixelFormat);
            textImg.Dispose();
            txtGfx.Dispose();
            gfx.Dispose();

            // Rotation runs after cropping, so a 90 or 270 degree turn swaps width and height.
            cropped.RotateFlip(rotateFlipType);

            return cropped;
        }
    }
}
