/*
 * A ToolStrip renderer that restyles menu shortcut text. The shortcut is drawn gray and converted
 * to upper case. It uses a smaller font and is placed in one right-aligned column per strip. The
 * base renderer then draws all text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Quarelix.Core.UI
{
    public class MenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// For each ToolStrip, the smallest shortcut X found so far. It is cleared whenever the
        /// painted strip's font changes.
        /// </summary>
        Hashtable ht = new Hashtable();
        int shortcutTextMargin = 5;
        Font cachedFont = null;
        private enum CaseConversion { None, Proper, Upper, Lower };
        CaseConversion caseConversion = CaseConversion.Upper;

        public MenuRenderer() { }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            ToolStrip parent = e.Item.Owner;
            if (parent.Font != cachedFont)
            {
                cachedFont = parent.Font;
                ht.Clear();
            }

            Font font = e.TextFont;
            ToolStripMenuItem child = e.Item as ToolStripMenuItem;
            if (child != null)
            {
                if (child.ShortcutKeys != Keys.None)
                {
                    // For an item with shortcut keys, a text pass that differs from the item's own
                    // Text is treated as the shortcut label.
                    if (e.Text != child.Text)
                    {
                        ToolStripItem owner = e.Item.OwnerItem;
                        ToolStrip ts = null;
                        if (owner is ToolStripMenuItem) // null if main menu
                        {
                            ts = ((ToolStripMenuItem)owner).DropDown;
                        }
                        else
                        {
                            ts = e.Item.Owner;
                        }

                        e.TextColor = SystemColors.GrayText;
                        e.TextFormat = TextFormatFlags.VerticalCenter;

                        string txt = e.Text;
                        if (caseConversion == CaseConversion.Upper) txt = txt.ToUpper();
                        else if (caseConversion == CaseConversion.Lower) txt = txt.ToLower();
                        e.Text = txt;

                        // The shortcut font is 70% of the item font, with a minimum of 6.8 points.
                        // For example, 10 pt gives 7, and 9 pt gives 6.3, raised to 6.8.
                        float szOrig = e.TextFont.Size;
                        float sz = szOrig * 0.7f;
                        if (sz < 6.8f) sz = 6.8f;
                        e.TextFont = FontEx.NewSize(e.TextFont, sz);
                        Size size = TextRenderer.MeasureText(e.Graphics, txt, e.TextFont);

                        int x = 0;
                        if (ts != null)
                        {
                            int parentWidth = ts.Width;
                            // Right-aligns the text with a 5-pixel margin. The column only moves
                            // left: the smallest X among the strip's items is kept, and the strip
                            // is invalidated so that items already painted redraw at that X. For
                            // example, a width of 200 with shortcut widths of 60 and 80 gives 135,
                            // then 115.
                            int desiredX = parentWidth - (size.Width + shortcutTextMargin);
                            int? ix = (int?)ht[ts];
                            if (ix == null || desiredX < ix.Value)
                            {
                                ix = desiredX;
                                ht[ts] = ix;
                                ts.Invalidate();
                            }
                            x = ix.Value;
                        }

                        Rectangle rc = e.TextRectangle;
                        rc.X = x;
                        e.TextRectangle = rc;
                    }
                }
            }
            base.OnRenderItemText(e);
            // The smaller shortcut font is made for this paint alone.
            if (e.TextFont != font)
                e.TextFont.Dispose();
        }
    }
}
