/*
 * Exercises three drawing helpers. A scan finds the box of non-white pixels in a bitmap. A text
 * measurer returns the ink box of drawn text and keeps results in a private static Hashtable,
 * which the tests read by reflection. An icon builder crops rendered text to its ink and can
 * rotate it. The scan serves as the yardstick for the other two.
 */
using System.Collections;
using System.Drawing;
using System.Reflection;
using Quarelix.Core.UI;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class DrawingTests
    {
        static readonly Font font = new Font(FontFamily.GenericSansSerif, 20);

        [Fact]
        public void ScanFindsTheInkBox()
        {
            using (var bitmap = new Bitmap(12, 12))
            {
                // Clearing to white gives a background with no ink, so the first scan returns
                // Rectangle.Empty.
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.White);
                Assert.Equal(Rectangle.Empty, MeasureString.Scan(bitmap));
                // Ink spanning x 3..7 and y 2..9.
                bitmap.SetPixel(3, 5, Color.Black);
                bitmap.SetPixel(7, 2, Color.Black);
                bitmap.SetPixel(5, 9, Color.Black);
                // Sizes count pixels inclusively: x 3..7 gives width 5 and y 2..9 gives height 8.
                // In the next call only (3,5) lies inside the 6 by 6 area, since (7,2) and (5,9)
                // fall outside it.
                Assert.Equal(new Rectangle(3, 2, 5, 8), MeasureString.Scan(bitmap));
                // Only the given area is scanned.
                Assert.Equal(new Rectangle(3, 5, 1, 1), MeasureString.Scan(bitmap, 6, 6));
            }
        }

        [Fact]
        public void MeasureGivesTheInkBoxOfDrawnTextAndCachesIt()
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Assert.Equal(Rectangle.Empty, MeasureString.Measure("", g, font));
                Rectangle ink = MeasureString.Measure("Hg", g, font);
                Size layout = Size.Ceiling(g.MeasureString("Hg", font));
                Assert.True(ink.Width > 0 && ink.Height > 0);
                // The ink box is smaller than the layout box, which includes padding and line
                // spacing around the glyphs.
                Assert.True(ink.Width < layout.Width && ink.Height < layout.Height);
                // Y is above zero because the layout leaves space above the top of the glyphs.
                Assert.True(ink.X >= 0 && ink.Y > 0);

                // Comparing the entry count shows that a repeat call adds nothing, while a
                // different draw method adds one entry, so the method is part of the key.
                var cache = (Hashtable)typeof(MeasureString).GetField("ht", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                int count = cache.Count;
                Assert.Equal(ink, MeasureString.Measure("Hg", g, font));
                Assert.Equal(count, cache.Count);
                MeasureString.Measure("Hg", g, font, DrawMethod.TextRenderer);
                Assert.Equal(count + 1, cache.Count);

                // The supplied rectangle is in the key: centred text moves right in a wider one.
                var centre = System.Windows.Forms.TextFormatFlags.HorizontalCenter;
                Rectangle narrow = MeasureString.Measure("Hg", g, font, DrawMethod.TextRenderer, centre, new Rectangle(0, 0, 200, 40));
                Assert.True(MeasureString.Measure("Hg", g, font, DrawMethod.TextRenderer, centre, new Rectangle(0, 0, 400, 40)).X > narrow.X);
            }
        }

        [Fact]
        public void CreateIconCropsTextToItsInkAndRotatesIt()
        {
            // Empty text still yields a 1 by 1 bitmap rather than an empty one.
            Assert.Equal(new Size(1, 1), BitmapUtil.CreateIcon("", font).Size);

            using (Bitmap icon = BitmapUtil.CreateIcon("-", font, Color.Black, Color.White))
            {
                Size layout;
                using (var b = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(b))
                    layout = Size.Ceiling(g.MeasureString("-", font));
                Assert.True(icon.Width < layout.Width && icon.Height < layout.Height);
                // A dash is wider than it is tall, so a crop to its ink must be too.
                Assert.True(icon.Width > icon.Height);
                // Every edge of the crop holds ink.
                Assert.Equal(new Rectangle(Point.Empty, icon.Size), MeasureString.Scan(icon));

                // A 90 degree rotation swaps the width and height of the crop.
                using (Bitmap rotated = BitmapUtil.CreateIcon("-", font, Color.Black, Color.White, rotateFlipType: RotateFlipType.Rotate90FlipNone))
                    Assert.Equal(new Size(icon.Height, icon.Width), rotated.Size);
            }

            // With a null background and the TextRenderer path, the crop still has ink on every
            // edge.
            using (Bitmap gdi = BitmapUtil.CreateIcon("-", font, Color.Black, null, DrawMethod.TextRenderer))
                Assert.Equal(new Rectangle(Point.Empty, gdi.Size), MeasureString.Scan(gdi));
        }
    }
}
