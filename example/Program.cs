using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Quarelix.Core.IO;
using Quarelix.Core.UI;

namespace Quarelix.Core.Example
{
    /// <summary>Keeps the main form's place and size.</summary>
    public class ExampleSettings : SettingsBase
    {
        public int Left, Top, Width, Height;
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ToolStripManager.Renderer = new MenuRenderer();

            var form = new Form { Text = "Quarelix.Core example", StartPosition = FormStartPosition.Manual };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 40, MinimumSize = new Size(0, 40) };
            var status = new Label { Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Text = "Ready" };
            bottom.Controls.Add(status);

            var menu = new MenuStrip { Dock = DockStyle.Top };
            var file = new ToolStripMenuItem("&File");
            // ShortcutKeys set as a property: Mono's constructor leaves the keys out.
            file.DropDownItems.Add(new ToolStripMenuItem("&Open", null, (s, e) => status.Text = "Open") { ShortcutKeys = Keys.Control | Keys.O });
            file.DropDownItems.Add(new ToolStripMenuItem("Save &as", null, (s, e) => status.Text = "Save as") { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S });
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => form.Close()) { ShortcutKeys = Keys.Alt | Keys.F4 });
            menu.Items.Add(file);

            var grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };
            Action<string, Control> addRow = (label, control) =>
            {
                grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
                grid.Controls.Add(control);
            };

            var password = new PasswordTextBox { Width = 200, Text = "secret" };
            addRow("Password:", password);

            var folder = new TextBox { Width = 260, Text = Environment.CurrentDirectory };
            var folderButton = SnapButton.CreateFolderButton(folder.Font.Size);
            folder.Snap(folderButton);
            addRow("Folder:", folder);

            var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            var info = SnapButton.CreateInfoButton(10);
            info.TriState = true;
            foreach (SnapButton b in new[] { SnapButton.CreateDeleteButton(10), info, SnapButton.CreateEditButton(10), folderButton })
            {
                SnapButton button = b;
                button.CheckChanged += (s, e) => status.Text = "CheckChanged: " + button.GlyphText + " is " + e.CheckState;
                if (button != folderButton)
                {
                    button.Size = button.PreferredSize;
                    buttons.Controls.Add(button);
                }
            }
            addRow("Snap buttons:", buttons);

            var ask = new Button { Text = "Ask", AutoSize = true };
            ask.Click += (s, e) =>
            {
                DialogResult r = MessageBox2.Show(form, "Go on?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, 10000, "Sure", "Not now");
                status.Text = "Answer: " + r;
            };
            var fail = new Button { Text = "Fail", AutoSize = true };
            fail.Click += (s, e) =>
            {
                try
                {
                    File.ReadAllText(Path.Combine(Path.GetTempPath(), "no-such-file.txt"));
                }
                catch (Exception ex)
                {
                    MessageBox2.ShowError(form, new InvalidOperationException("Could not load the file.", ex));
                }
            };
            var boxes = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            boxes.Controls.Add(ask);
            boxes.Controls.Add(fail);
            addRow("Message boxes:", boxes);

            form.Controls.Add(grid);
            form.Controls.Add(bottom);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;

            // The info label needs a parent whose handle exists.
            form.Load += (s, e) => bottom.Controls.Add(new InfoLabel { AutoSize = true });

            ExampleSettings settings = File.Exists(SettingsBase.DefaultFilePath)
                ? SettingsBase.FromXML<ExampleSettings>(SettingsBase.DefaultFilePath)
                : new ExampleSettings();
            if (settings.Width > 0)
                form.Bounds = new Rectangle(settings.Left, settings.Top, settings.Width, settings.Height);
            else
                form.Pack();
            form.FormClosing += (s, e) =>
            {
                Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                settings.Left = r.Left;
                settings.Top = r.Top;
                settings.Width = r.Width;
                settings.Height = r.Height;
                // Save goes through SaveAs, which takes DefaultFilePath while FilePath is empty.
                settings.Save();
            };

            form.Show2();
            Application.Run(form);
        }
    }
}
