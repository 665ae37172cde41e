/*
 * Attaches a second control, such as a button or label, inside the right edge of a TextBox or
 * ComboBox edit area and keeps it sized, placed, coloured and scaled with its host. Snap builds a
 * Data object for the pair and keeps it in a static table until the host is disposed. The Data
 * constructor wires host and snapped-control events and runs a first layout pass. That pass
 * measures the host, sizes the snapped control, positions it against the native edit window's
 * width and reserves a right margin so typed text stays clear of it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace Quarelix.Core.UI
{
    public static class TextBoxSnapEx
    {
        /// <summary>
        /// Holds each Data against its host control so the Data and its handlers stay reachable;
        /// calling Snap again on the same host replaces the stored entry.
        /// </summary>
        static Hashtable ht = new Hashtable();

        public static void Snap(this ComboBox comboBox,
           Control snapControl,
           Color? mouseHoverForeColor = null, Color? mouseHoverBackColor = null,
           double widthFactor = 1, double heightFactor = 1)
        {
            Data c = new Data(comboBox, snapControl, mouseHoverForeColor, mouseHoverBackColor, widthFactor, heightFactor);
            c.TextBox = comboBox;
            // Drops the table entry once the combo box is disposed.
            comboBox.Disposed += delegate { ht.Remove(comboBox); };
            ht[comboBox] = c;
        }

        public static void Snap(this TextBox textBox, 
            Control snapControl, 
            Color? mouseHoverForeColor = null, Color? mouseHoverBackColor = null, 
            double widthFactor = 1, double heightFactor = 1)
        {
            Data c = new Data(textBox, snapControl, mouseHoverForeColor, mouseHoverBackColor, widthFactor, heightFactor);
            c.TextBox = textBox;
            textBox.Disposed += delegate { ht.Remove(textBox); };
            ht[textBox] = c;
        }

        /// <summary>
        /// Per-host state that owns the layout closure, the hover colours and the font-size link
        /// between the host and its snapped control.
        /// </summary>
        class Data
        {
            [DllImport("user32.dll")]
            static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

            [DllImport("user32.dll")]
            static extern Boolean GetWindowRect(IntPtr hWnd, out RECT lpRect);

            struct RECT
            {
                public int Left, Top, Right, Bottom;
            }

            [DllImport("user32.dll")]
            static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
            /// <summary>
            /// Set while the hover handlers change colours, so the colour-changed handlers do not
            /// record hover colours as the ones to restore.
            /// </summary>
            bool isAdjusting = false;

            Color _backColor;
            Color _foreColor;
            /// <summary>
            /// Snapped-control font size minus host font size, captured once, so later host font
            /// changes keep the same difference.
            /// </summary>
            float fontSizeDelta;

            public Control TextBox { get; set; }
            public Control SnapControl { get; set; }
            public Color? MouseHoverBackColor { get; set; }
            public Color? MouseHoverForeColor { get; set; }
            public double WidthFactor { get; set; }
            public double HeightFactor { get; set; }

            public Data(Control tb,
                Control snapControl,
                Color? mouseHoverForeColor = null, Color? mouseHoverBackColor = null,
                double widthFactor = 1, double heightFactor = 1)
            {
                // A SnapButton's own WidthFactor is used only when the caller left widthFactor at
                // its default of 1.
                if (widthFactor == 1 && snapControl is SnapButton)
                {
                    SnapButton snapButton = (SnapButton)snapControl;
                    if (snapButton.WidthFactor.HasValue)
                        widthFactor = snapButton.WidthFactor.Value;
                }

                TextBox = tb;
                SnapControl = snapControl;
                this.MouseHoverForeColor = mouseHoverForeColor;
                this.MouseHoverBackColor = mouseHoverBackColor;
                this.WidthFactor = widthFactor;
                this.HeightFactor = heightFactor;

                this.fontSizeDelta = snapControl.Font.Size - tb.Font.Size;

                // A TextBox hosts the snapped control as a managed child; for a ComboBox it is
                // instead re-parented natively into the edit window once a handle exists.
                if (tb is TextBox)
                    tb.Controls.Add(snapControl);
                // The colours to go back to on MouseLeave start as the control's own; a colour
                // taken from its parent stays empty, so that it keeps following the parent.
                _backColor = snapControl.Parent != null && snapControl.BackColor == snapControl.Parent.BackColor ? Color.Empty : snapControl.BackColor;
                _foreColor = snapControl.Parent != null && snapControl.ForeColor == snapControl.Parent.ForeColor ? Color.Empty : snapControl.ForeColor;

                Action callResize = null;
                // Native edit window the layout measures and sends the margin message to; while it
                // is zero, callResize does nothing.
                IntPtr hwnd = IntPtr.Zero;

                if (tb is TextBox)
                {
                    // A handle made again later, e.g. by a property change, is picked up too.
                    if (tb.IsHandleCreated)
                        hwnd = tb.Handle;
                    tb.HandleCreated += delegate { hwnd = tb.Handle; callResize(); };
                }
                else if (tb is ComboBox)
                {
                    // The snapped control is moved into the combo box's inner edit window, taken
                    // from COMBOBOXINFO, so it is drawn inside the text area.
                    if (tb.IsHandleCreated)
                    {
                        COMBOBOXINFO cbInfo = COMBOBOXINFO.GetInfo((ComboBox)tb);
                        hwnd = cbInfo.hwndEdit;
                        SetParent(snapControl.Handle, hwnd);
                    }
                    else
                        tb.HandleCreated += delegate
                        {
                            COMBOBOXINFO cbInfo = COMBOBOXINFO.GetInfo((ComboBox)tb);
                            hwnd = cbInfo.hwndEdit;
                            SetParent(snapControl.Handle, hwnd);
                            callResize();
                        };

                    // The combo box is repainted on text changes, mouse moves and mouse presses.
                    tb.TextChanged += delegate
                    {
                        tb.Refresh();
                    };

                    // SnapControl will participate in the tab order of the parent container
                    tb.PreviewKeyDown += delegate(object o, PreviewKeyDownEventArgs e)
                    {
                        if (e.KeyData == Keys.Tab && snapControl.CanFocus && snapControl.TabStop)
                        {
                            e.IsInputKey = true;
                        }
                    };
                    tb.KeyDown += delegate(object o, KeyEventArgs e)
                    {
                        if (e.KeyData == Keys.Tab)
                        {
                            if (snapControl.Focus())
                                e.Handled = true;
                        }                        
                    };
                    snapControl.PreviewKeyDown += delegate(object o, PreviewKeyDownEventArgs e)
                    {
                        // Shift+Tab or Left returns focus to the combo box; plain Tab or Right
                        // skips past it to the next control after the combo box on the top-level
                        // form.
                        if (e.KeyCode == Keys.Tab || e.KeyData == Keys.Left || e.KeyData == Keys.Right)
                        {
                            if (e.Modifiers == Keys.Shift || e.KeyData == Keys.Left)
                                tb.Focus();
                            else
                            {
                                Control form = tb.TopLevelControl;
                                form.SelectNextControl(tb, true, true, true, true);
                            }
                        }
                        else if (e.KeyCode == Keys.Escape)
                        {
                            ((ComboBox)tb).DroppedDown = false;
                            tb.Focus();
                        }
                        
                    };
                    tb.MouseMove += delegate
                    {
                        tb.Refresh();
                    };
                    tb.MouseDown += delegate
                    {
                        tb.Refresh();
                    };
                }

                // Height is the host height less 4, scaled by HeightFactor. A narrower preferred
                // width grows toward that height by WidthFactor without passing it. Example: host
                // 24 high gives 20; preferred width 12 with WidthFactor 0.5 gives 12 + 8 × 0.5 =
                // 16.
                callResize = delegate()
                {
                    if (hwnd == IntPtr.Zero)
                        return;

                    int tbHeight = tb.Height - 4;
                    int ch = (int)Math.Round(tbHeight * HeightFactor);
                    Size prefSz = snapControl.GetPreferredSize(Size.Empty);
                    int cw = prefSz.Width;
                    if (cw < ch)
                    {
                        cw = (int)Math.Round(cw + (ch - cw) * WidthFactor);
                        if (cw > ch)
                            cw = ch;
                    }

                    if (tb is ComboBox)
                    {
                        // Combo boxes get a 2-pixel-shorter snapped control.
                        ch -= 2;
                    }

                    snapControl.Size = new Size(cw, ch);

                    int cx = 0;
                    int cy = 0;

                    // Labels are offset using the measured text rectangle, which needs a handle
                    // for CreateGraphics; until the label has one, the pass stops after sizing.
                    if (snapControl is Label)
                    {
                        if (!snapControl.IsHandleCreated)
                            return;

                        int y = 0;
                        using (Graphics g = snapControl.CreateGraphics())
                        {
                            Rectangle mg = MeasureString.Measure(snapControl.Text, g, snapControl.Font, DrawMethod.Graphics);
                            cx = mg.X / 2;
                            y = mg.Y / 2;
                        }
                        cy = ((tbHeight - (ch + 2)) / 2) - y + 2;
                        cx -= 3;
                    }
                    else
                    {
                        if (tb is ComboBox)
                            cx = 0;
                        else
                            cx = 4;

                        // Other controls are centred vertically, never above the top, with a
                        // 4-pixel right inset in a TextBox and none in a ComboBox.
                        cy = Math.Max(0, (tbHeight - snapControl.Height) / 2);
                    }

                    if (cy > 0 && tb is ComboBox)
                        cy--;

                    RECT r = new RECT();
                    // The native edit window's own width is used, which for a combo box leaves out
                    // the drop-down button.
                    GetWindowRect(hwnd, out r);
                    int editw = r.Right - r.Left;

                    if (snapControl.Dock == DockStyle.None)
                    {
                        // Example: edit width 100, cw 16, cx 4 places the control at x = 80. A
                        // negative x leaves the control where it was, and a docked control is
                        // never moved here.
                        int x = editw - cw - cx;

                        if (x >= 0)
                        {
                            snapControl.Location = new Point(x, cy);
                            snapControl.Invalidate();
                        }
                    }

                    // Message 0xD3 with the EC_RIGHTMARGIN flag and cw in the high word of the
                    // last argument, so the edit keeps its text clear of the snapped control.
                    SendMessage(hwnd, 0xD3, (IntPtr)EM_SETMARGINS.EC_RIGHTMARGIN, (IntPtr)(cw << 16));
                };
                // Layout is queued with BeginInvoke so it runs after the current size change
                // finishes; exceptions from queuing or from the layout itself are ignored.
                tb.SizeChanged += delegate
                {
                    if (tb.IsHandleCreated && !tb.IsDisposed)
                    {
                        try
                        {
                            tb.BeginInvoke((Action)delegate
                            {
                                try
                                {
                                    callResize();
                                }
                                catch
                                {
                                }
                            });
                        }
                        catch
                        {
                        }
                    }
                };


                if (snapControl is Button)
                {
                    Button button = (Button)snapControl;
                    button.FlatAppearance.BorderColor = Color.Black;
                    button.FlatAppearance.BorderSize = 0;
                }
                // A snapped control that shares the host's cursor (for example the text I-beam) is
                // switched to the default arrow.
                if (snapControl.Cursor == tb.Cursor)
                    snapControl.Cursor = Cursors.Default;

                snapControl.MouseEnter += new EventHandler(c_MouseEnter);
                snapControl.MouseLeave += new EventHandler(c_MouseLeave);
                snapControl.BackColorChanged += new EventHandler(c_BackColorChanged);
                snapControl.ForeColorChanged += new EventHandler(c_ForeColorChanged);
                tb.FontChanged += new EventHandler(tb_FontChanged);

                // First layout pass; it returns at once if no native handle was available yet, and
                // the HandleCreated handlers repeat it later.
                callResize();
            }

            /// <summary>
            /// Example: host 9 pt and snapped control 8 pt give delta -1; a host change to 12 pt
            /// sets the snapped font to 11 pt. Differences under 0.01 are skipped so an unchanged
            /// size does not assign a new font.
            /// </summary>
            void tb_FontChanged(object sender, EventArgs e)
            {
                Control tb = (Control)sender;
                float tbFontSize = tb.Font.Size;

                Control snapControl = SnapControl;
                float snapFontSize = snapControl.Font.Size;
                float tbFontSlizePlusDelta = tbFontSize + fontSizeDelta; 
                if (Math.Abs(tbFontSlizePlusDelta - snapFontSize) > 1.0E-2)
                    snapControl.Font = FontEx.NewSize(snapControl.Font, tbFontSize + fontSizeDelta);
            }

            void c_ForeColorChanged(object sender, EventArgs e)
            {
                // Colour changes made outside hover become the new colours to restore on
                // MouseLeave.
                if (this.isAdjusting)
                    return;

                Control c = (Control)sender;
                _foreColor = c.ForeColor;
            }

            void c_BackColorChanged(object sender, EventArgs e)
            {
                if (this.isAdjusting)
                    return;

                Control c = (Control)sender;
                _backColor = c.BackColor;
            }

            /// <summary>
            /// Only the colours with a hover value are changed, under isAdjusting so they are not
            /// stored as base colours.
            /// </summary>
            private void c_MouseEnter(object sender, EventArgs e)
            {
                isAdjusting = true;
                Control c = (Control)sender;
                if (MouseHoverBackColor != null) c.BackColor = MouseHoverBackColor.Value;
                if (MouseHoverForeColor != null) c.ForeColor = MouseHoverForeColor.Value;
                isAdjusting = false;
            }

            /// <summary>
            /// Restores only the colours changed on enter; an empty stored colour makes the control
            /// follow its parent again.
            /// </summary>
            private void c_MouseLeave(object sender, EventArgs e)
            {
                isAdjusting = true;
                Control c = (Control)sender;
                if (MouseHoverBackColor != null) c.BackColor = _backColor;
                if (MouseHoverForeColor != null) c.ForeColor = _foreColor;
                isAdjusting = false;
            }
        }
    }
}
