/*
 * Extension methods that show, raise, center and size WinForms forms. BringToFront2 reposts itself
 * to the form's thread when called from another thread, then calls Show2, which decides whether to
 * recenter through CenterOn before showing. The static htForms table records which forms Show2 has
 * already shown once. PackSize estimates a client size from the children's preferred sizes, and
 * Pack applies it.
 */
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Quarelix.Core.Utils;
using System;

namespace Quarelix.Core.UI
{
    public static class FormEx
    {
        /// <summary>
        /// Delegate that BringToFront2 passes to BeginInvoke to call itself again on the form's
        /// thread.
        /// </summary>
        static private Action<Form> callBringToFront2 = new Action<Form>(BringToFront2);

		public static void BringToFront2(this Form f)
		{
			if (f == null) return;
			// From another thread, the call is queued and returns at once. It is skipped if the
			// form has no handle or is disposed, and any exception from posting is swallowed.
			if (f.InvokeRequired) {
				try {
                    if (f.IsHandleCreated && !f.IsDisposed) f.BeginInvoke(callBringToFront2, f);
                } catch { }
				return;
			}

			f.Show2();

		    if (f.WindowState == FormWindowState.Minimized)
		    {
		        f.WindowState = FormWindowState.Normal;
		    }

            f.Activate();

		    f.BringToFront();

		    f.Focus();
		}

        /// <summary>
        /// Forms that Show2 has shown at least once. The form is both key and value, and a form is
        /// removed when it is disposed.
        /// </summary>
        static Hashtable htForms = new Hashtable();

        /// <summary>
        /// If the form is not visible, the first time we show it, we make sure it fits
        /// on a screen; subsequent times we won't change its location on the first call to Show
        /// </summary>
		public static void Show2(this Form f)
		{
			Rectangle rect = Rectangle.Empty;
			if (f.WindowState == FormWindowState.Minimized) rect = f.RestoreBounds; else rect = f.Bounds;

            // determine if it's the first time its shown
            bool centerIt = false;
            // First show: the form is registered and is centered only if its Location is still
            // (0,0).
            if (htForms[f] == null)
            {
                htForms[f] = f;
                f.Disposed += new EventHandler(delegate (object sender, EventArgs e) { htForms.Remove(f); });
                centerIt = f.Location == Point.Empty;
            }
            else
            {
                // On later shows of a hidden owned form, it is recentered when
                // ScreenUtils.MostOverlap puts the form and its owner on different screens.
                if (!f.Visible)
                {
                    Form owner = f.Owner;
                    if (owner != null)
                    {
                        Rectangle ownerRect = Rectangle.Empty;
                        if (owner.WindowState == FormWindowState.Minimized) ownerRect = owner.RestoreBounds; else ownerRect = owner.Bounds;
                        centerIt = ScreenUtils.MostOverlap(rect) != ScreenUtils.MostOverlap(ownerRect);
                    }
                }
            }

			// An owner that is not disposed is the centering target. Otherwise the form is
			// centered on the screen that its bounds overlap most.
			if (centerIt || !ScreenUtils.IsOnScreen(rect, 0.6))
			{
				Form owner = f.Owner;
				if (owner != null && !owner.IsDisposed)
				{
					f.CenterOn(owner);
				}
				else
				{
					Screen s = ScreenUtils.MostOverlap(rect);
					f.CenterOn(s);
				}
			}

			if (f.WindowState == FormWindowState.Minimized)
			{
				f.WindowState = FormWindowState.Normal;
				f.Activate();
			}

			f.Show();
            f.Focus(); // fixes a glitch where the control with focus is drawn gray 
		}

		/// <summary>
		/// Uses the restore size when the form is minimized. With no host, the form is centered on
		/// the primary working area. A Form host is located by its Location, and any other control
		/// by PointToScreen. For example, a host at (100,50) sized 800x600 with a 400x300 form
		/// gives (300,200). The ScreenUtils.FitOnScreen offset is then added.
		/// </summary>
		public static void CenterOn(this Form f, Control host)
		{
			f.StartPosition = FormStartPosition.Manual;

			int x, y;
			int width;
			int height;
			if (f.WindowState == FormWindowState.Minimized)
			{
                Rectangle rect = f.RestoreBounds;
				width = rect.Width;
				height = rect.Height;
			}
			else
			{
				Size size = f.Size;
				width = size.Width;
				height = size.Height;
			}

			if (host == null)
			{
				Rectangle rect = Screen.PrimaryScreen.WorkingArea;
				x = rect.X + (rect.Width - width) / 2;
				y = rect.Y + (rect.Height - height) / 2;
				f.Location = new Point(x, y);
			}
			else
			{
				Point p;
		        if (host is Form)
		        {
		            p = host.Location;
		        }
		        else
		        {
                    p = host.PointToScreen(Point.Empty);
		        }

			    x = p.X + (host.Width - width) / 2;
				y = p.Y + (host.Height - height) / 2;

				f.Location = new Point(x, y);
			}

			Point delta = ScreenUtils.FitOnScreen(x, y, width, height);
			f.Location = new Point(x + delta.X, y + delta.Y);
		}

		/// <summary>
		/// Centers on the working area only. No FitOnScreen offset is applied here.
		/// </summary>
		public static void CenterOn(this Form f, Screen s)
		{
			Size size = Size.Empty;
			if (f.WindowState == FormWindowState.Minimized) size = f.RestoreBounds.Size; else size = f.Size;
			int width = size.Width;
			int height = size.Height;

			Rectangle rect = s.WorkingArea;
			int x = rect.X + (rect.Width - width) / 2;
			int y = rect.Y + (rect.Height - height) / 2;
			f.Location = new Point(x, y);
		}

		/// <summary>
		/// The widest and tallest Fill-docked child sets the base size. Left/Right widths are added
		/// to the width and Top/Bottom heights to the height. Any child that is larger on its own
		/// raises the result. For example, a 300x200 fill, a 100-wide left panel and a 40-high top
		/// bar give 400x240. Each side is capped at 90% of the working area of the owner's screen.
		/// </summary>
		public static Size PackSize(this Form f)
		{
			Form f2 = f;
			var l = Find(f2, DockStyle.Left, DockStyle.Right);
			var t = Find(f, DockStyle.Top, DockStyle.Bottom);
			var c = Find(f, DockStyle.Fill);

			var ht = new Hashtable();
			foreach (Control o in f.Controls)
			{
				Control ctl = (Control)o;
				ht[ctl] = ctl.PreferredSize;
			}

			int maxHeight = 0;
			int minWidth = 0;
			foreach (var o in c)
			{
				Control ctl = (Control)o;
				Size sz = (Size)ht[ctl];
				if (sz.Height > maxHeight) maxHeight = sz.Height;
				if (sz.Width > minWidth) minWidth = sz.Width;
			}

			foreach (var o in l)
			{
				Control ctl = (Control)o;
				Size sz = (Size)ht[ctl];
				minWidth += sz.Width;
			}

			foreach (var o in t)
			{
				Control ctl = (Control)o;
				Size sz = (Size)ht[ctl];
				maxHeight += sz.Height;
			}

			foreach (var o in f.Controls)
			{
				Control ctl = (Control)o;
				Size sz = (Size)ht[ctl];
				if (sz.Width > minWidth) minWidth = sz.Width;
				if (sz.Height > maxHeight) maxHeight = sz.Height;
			}

		    Form parent = f.Owner != null ? f.Owner : f;
		    var screen = Screen.FromControl(parent);

		    minWidth = Math.Min(minWidth, (int)(screen.WorkingArea.Width * 0.9));
		    maxHeight = Math.Min(maxHeight, (int)(screen.WorkingArea.Height * 0.9));

			return new Size(minWidth, maxHeight);
		}

        /// <summary>
        /// The extras are added after the 90% cap and set ClientSize, so borders are not counted.
        /// </summary>
        public static void Pack(this Form f, int extraWidth = 0, int extraHeight = 0)
        {
            Size sz = f.PackSize();

            sz.Width += extraWidth;
            sz.Height += extraHeight;

            f.ClientSize = sz;
        }

		/// <summary>
		/// Checks only direct children whose Dock is one of the given styles.
		/// </summary>
		private static List<Control> Find(Form f, params DockStyle[] ds)
		{
			List<Control> list = new List<Control>();
			foreach (Control c in f.Controls)
			{
				if (((IList)ds).Contains(c.Dock)) list.Add(c);
			}
			return list;
		}
	}
}
