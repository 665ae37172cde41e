using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;

namespace Quarelix.Core.UI
{
    /// <summary>
    /// Font construction helpers.
    /// </summary>
    public static class FontEx
    {
        public static Font New(string familyName, float size)
        {
            return new Font(familyName, size);
        }

        public static Font New(FontFamily family, float size)
        {
            return new Font(family, size);
        }

        /// <summary>
        /// Same family, style and unit as font, with a new size.
        /// </summary>
        public static Font NewSize(Font font, float size)
        {
            return new Font(font.FontFamily, size, font.Style, font.Unit);
        }

        /// <summary>
        /// Same family, size and unit as font, with a new style.
        /// </summary>
        public static Font NewStyle(Font font, FontStyle style)
        {
            return new Font(font, style);
        }

        /// <summary>
        /// Each glyph is meant for the family at the same index. Takes the first installed family
        /// that has a glyph; where none is installed, the last family that has one. Its size and
        /// style are the entries at the same index, or the last entry of a shorter array.
        /// </summary>
        public static void CreateFont(string[] families, float[] fontSizes, FontStyle[] fontStyles, string[] glyphs, out Font font, out string glyph)
        {
            int count = Math.Min(families.Length, glyphs.Length);
            int index = count - 1;
            using (InstalledFontCollection installed = new InstalledFontCollection())
            {
                FontFamily[] installedFamilies = installed.Families;
                for (int i = 0; i < count; i++)
                {
                    if (installedFamilies.Any(f => string.Equals(f.Name, families[i], StringComparison.OrdinalIgnoreCase)))
                    {
                        index = i;
                        break;
                    }
                }
            }
            float size = fontSizes[Math.Min(index, fontSizes.Length - 1)];
            FontStyle style = fontStyles[Math.Min(index, fontStyles.Length - 1)];
            font = new Font(families[index], size, style);
            glyph = glyphs[index];
        }
    }
}
