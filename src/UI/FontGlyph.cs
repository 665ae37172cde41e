/*
 * Pairs a text string with the Font to draw it in; both are fixed at construction, and ToString
 * returns the text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quarelix.Core.UI
{
    public class FontGlyph
    {
        public readonly string Text;
        public readonly Font Font;

        public FontGlyph(Font font, string text)
        {
            Font = font;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
