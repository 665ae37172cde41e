using System;
using System.Drawing;
using System.Windows.Forms;
using Quarelix.Core.UI;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class ControlTests
    {
        [Fact]
        public void InfoLabelTakesHoverColorWhileTheMouseIsOver()
        {
            var label = new InfoLabel();
            Color link = label.LinkColor;
            Assert.Equal(DockStyle.Right, label.Dock);
            Events.Raise(label, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(label.HoverColor, label.LinkColor);
            Assert.NotEqual(link, label.LinkColor);
            Events.Raise(label, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(link, label.LinkColor);

            // Hidden before any window handle exists.
            using (var form = new Form())
            {
                form.Controls.Add(label);
                label.Visible = false;
            }
        }

        static ToolStripItemTextRenderEventArgs Draw(ToolStripRenderer renderer, ToolStripItem item, string text, Font font)
        {
            using (var bitmap = new Bitmap(200, 30))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                var e = new ToolStripItemTextRenderEventArgs(g, item, text, new Rectangle(100, 0, 80, 20), SystemColors.MenuText, font, TextFormatFlags.Default);
                renderer.DrawItemText(e);
                return e;
            }
        }

        [Fact]
        public void MenuRendererDrawsShortcutsGrayUpperCaseSmallerOnOneLeftEdge()
        {
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            var open = new ToolStripMenuItem("Open") { ShortcutKeys = Keys.Control | Keys.O };
            var save = new ToolStripMenuItem("Save") { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S };
            file.DropDownItems.Add(open);
            file.DropDownItems.Add(save);
            menu.Items.Add(file);
            var renderer = new MenuRenderer();

            var e = Draw(renderer, open, "Ctrl+O", new Font(FontFamily.GenericSansSerif, 12));
            Assert.Equal("CTRL+O", e.Text);
            Assert.Equal(SystemColors.GrayText, e.TextColor);
            Assert.Equal(12 * 0.7f, e.TextFont.Size, 3);
            int openX = e.TextRectangle.X;

            // The longer shortcut moves the shared edge left; later shortcuts use it.
            int saveX = Draw(renderer, save, "Ctrl+Shift+S", new Font(FontFamily.GenericSansSerif, 12)).TextRectangle.X;
            Assert.True(saveX < openX);
            Assert.Equal(saveX, Draw(renderer, open, "Ctrl+O", new Font(FontFamily.GenericSansSerif, 12)).TextRectangle.X);

            // A small font is not made smaller than 6.8 pt; the item's own text is left alone.
            Assert.Equal(6.8f, Draw(renderer, open, "Ctrl+O", new Font(FontFamily.GenericSansSerif, 8)).TextFont.Size, 3);
            var own = Draw(renderer, open, "Open", new Font(FontFamily.GenericSansSerif, 12));
            Assert.Equal("Open", own.Text);
            Assert.Equal(12f, own.TextFont.Size, 3);
            Assert.Equal(100, own.TextRectangle.X);
        }

        [Fact]
        public void PasswordTextBoxShowsThePasswordInMonospaceOnlyWhenAsked()
        {
            var box = new PasswordTextBox { Text = "secret" };
            Font normal = box.Font;
            Assert.True(box.UseSystemPasswordChar);
            Assert.False(box.ShowPassword);

            box.ShowPassword = true;
            Assert.False(box.UseSystemPasswordChar);
            Assert.Equal(FontFamily.GenericMonospace.Name, box.Font.FontFamily.Name);
            box.ShowPassword = false;
            Assert.True(box.UseSystemPasswordChar);
            Assert.Equal(normal.FontFamily.Name, box.Font.FontFamily.Name);

            // Pressing the eyeball does the same.
            var eyeball = (SnapButton)box.ShowPasswordControl;
            Assert.Same(box, eyeball.Parent);
            eyeball.CheckState = CheckState.Checked;
            Assert.True(box.ShowPassword);
            eyeball.CheckState = CheckState.Unchecked;
            Assert.False(box.ShowPassword);
        }

        static void Click(SnapButton button)
        {
            Events.Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            Events.Raise(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        [Fact]
        public void SnapButtonCyclesItsStatesByClickAndSpace()
        {
            var button = SnapButton.CreateDeleteButton(10);
            button.Size = new Size(20, 20);
            int changes = 0;
            button.CheckChanged += (s, e) => changes++;

            Click(button);
            Assert.Equal(CheckState.Checked, button.CheckState);
            Events.Raise(button, "OnKeyDown", new KeyEventArgs(Keys.Space));
            Assert.Equal(CheckState.Unchecked, button.CheckState);
            button.Checked = false;
            Assert.Equal(2, changes);

            // Released outside the button: no click.
            Events.Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            Events.Raise(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 50, 50, 0));
            Assert.Equal(CheckState.Unchecked, button.CheckState);

            button.TriState = true;
            button.CheckState = CheckState.Checked;
            Click(button);
            Assert.Equal(CheckState.Indeterminate, button.CheckState);
            Events.Raise(button, "OnKeyDown", new KeyEventArgs(Keys.Space));
            Assert.Equal(CheckState.Unchecked, button.CheckState);
            Assert.Equal(5, changes);
        }

        [Fact]
        public void SnapButtonPicksColoursForItsState()
        {
            var button = SnapButton.CreateInfoButton(10, invertColors: true);
            Bitmap img;
            Color bg;
            SnapButton.GetImageAndBackgroundColor(button, true, true, false, true, out img, out bg);
            Assert.Equal(button.BackColors.HotChecked, bg);
            SnapButton.GetImageAndBackgroundColor(button, true, false, true, false, out img, out bg);
            Assert.Equal(button.BackColors.HotUnchecked, bg);
            SnapButton.GetImageAndBackgroundColor(button, true, false, false, false, out img, out bg);
            Assert.Equal(button.BackColors.Unchecked, bg);

            var parent = new Panel { BackColor = Color.Olive };
            parent.Controls.Add(button);
            SnapButton.GetImageAndBackgroundColor(button, false, false, false, false, out img, out bg);
            Assert.Equal(Color.Olive, bg);
            parent.Enabled = false;
            SnapButton.GetImageAndBackgroundColor(button, false, false, false, false, out img, out bg);
            Assert.Equal(button.BackColors.Disabled, bg);
        }

        [Fact]
        public void EachSnapButtonFactoryGivesItsGlyphImagePlusTwo()
        {
            foreach (SnapButton button in new[] { SnapButton.CreateDeleteButton(10), SnapButton.CreateEyeballButton(10),
                SnapButton.CreateFolderButton(10), SnapButton.CreateInfoButton(10), SnapButton.CreateEditButton(10) })
            {
                Assert.False(string.IsNullOrEmpty(button.GlyphText));
                Size glyph = BitmapUtil.CreateIcon(button.GlyphText, button.Font).Size;
                Assert.True(glyph.Width > 1 && glyph.Height > 1, button.GlyphText);
                Assert.Equal(new Size(glyph.Width + 2, glyph.Height + 2), button.GetPreferredSize(Size.Empty));
            }
        }

        [Fact]
        public void SnappedControlLivesInTheTextBoxAndFollowsIt()
        {
            var textBox = new TextBox { Font = new Font(FontFamily.GenericSansSerif, 9) };
            var label = new Label { Text = "x", Font = new Font(FontFamily.GenericSansSerif, 8), Cursor = Cursors.IBeam };
            textBox.Snap(label, Color.Red, Color.Yellow);
            // Colours set after snapping are the ones to go back to.
            label.BackColor = Color.White;
            label.ForeColor = Color.Black;

            Assert.Same(textBox, label.Parent);
            Assert.Equal(Cursors.Default, label.Cursor);
            Events.Raise(label, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(Color.Red, label.ForeColor);
            Assert.Equal(Color.Yellow, label.BackColor);
            Events.Raise(label, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(Color.Black, label.ForeColor);
            Assert.Equal(Color.White, label.BackColor);

            textBox.Font = new Font(FontFamily.GenericSansSerif, 12);
            Assert.Equal(11f, label.Font.Size, 3);

            // Colours set before snapping are kept too.
            var own = new Label { BackColor = Color.Green, ForeColor = Color.Blue };
            textBox.Snap(own, Color.Red, Color.Yellow);
            Events.Raise(own, "OnMouseEnter", EventArgs.Empty);
            Events.Raise(own, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(Color.Green, own.BackColor);
            Assert.Equal(Color.Blue, own.ForeColor);
        }

        [Fact]
        public void TabInASnappedComboBoxGoesToTheSnappedControl()
        {
            using (var form = new Form())
            {
                var combo = new ComboBox();
                var button = SnapButton.CreateEditButton(9);
                form.Controls.Add(combo);
                form.Controls.Add(button);
                form.Show();
                combo.Snap(button);
                combo.Focus();

                var preview = new PreviewKeyDownEventArgs(Keys.Tab);
                Events.Raise(combo, "OnPreviewKeyDown", preview);
                Assert.True(preview.IsInputKey);
                var key = new KeyEventArgs(Keys.Tab);
                Events.Raise(combo, "OnKeyDown", key);
                Assert.True(key.Handled);
                Assert.True(button.Focused);
            }
        }

        [Fact]
        public void FontGlyphShowsItsTextInAList()
        {
            var list = new ListBox();
            var glyph = new FontGlyph(new Font(FontFamily.GenericSansSerif, 10), "abc");
            list.Items.Add(glyph);
            Assert.Equal("abc", list.GetItemText(list.Items[0]));
        }
    }
}
