/*
 * A toggle button control that draws a text glyph instead of a picture. Each visual state gets its
 * own glyph bitmap, built on first use and cached; on every paint, GetImageAndBackgroundColor
 * picks one bitmap and a background colour from the check state, hover, press, focus and enabled
 * state, and the enabled state of the nearest parent. A mouse release inside the control, or the
 * Space key, moves CheckState on through NextState, which raises CheckChanged and repaints. The
 * static factories pass parallel arrays of candidate families, sizes, styles and glyphs to
 * FontEx.CreateFont and apply SnapColors sets. Colours are read only when a bitmap is built, so
 * later colour changes show only after DisposeImages clears the cache.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quarelix.Core.Utils;

namespace Quarelix.Core.UI {
	/// <summary>
	/// a checkbox-style Button that draws images as text
	/// </summary>
	public class SnapButton : UserControl {

		/// <summary>
		/// Native lookup of a window's parent handle, used by the instance GetParent to walk the
		/// native window chain.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetParent")]
		static extern IntPtr GetParent(IntPtr hWnd);

		#region Events

		/// <summary>
		/// Raised only by the CheckState setter, only when the value really changes, and before the
		/// repaint is requested; the args carry the new state.
		/// </summary>
		public event EventHandler<CheckStateEventArgs> CheckChanged;

		#endregion

		#region Fields

		/// <summary>
		/// Per-state glyph colours. When null, every enabled state uses ImageEnabled. The hot,
		/// checked and indeterminate image getters dereference it, so they are reached only when it
		/// is set.
		/// </summary>
		public SnapColors ForeColors;
		/// <summary>
		/// Per-state background colours; when null, the enabled background is always BackColor.
		/// </summary>
		public SnapColors BackColors;

		/// <summary>
		/// Button makes hover, focus and press drive the look and ignores the check state; Normal
		/// reflects the check state and previews the next one while pressed.
		/// </summary>
		public Appearance Appearance = Appearance.Normal;
		/// <summary>
		/// Used for the enabled and disabled images, and as the fallback whenever a state-specific
		/// glyph is null or empty.
		/// </summary>
		public string GlyphText;
		public string GlyphTextChecked;
		public string GlyphTextIndeterminate;
		public string GlyphTextHotChecked;
		public string GlyphTextHotUnchecked;
		public string GlyphTextHotIndeterminate;
		/// <summary>
		/// Used for the hot images and falls back to Font when null. OnFontChanged resizes it to
		/// match Font.
		/// </summary>
		public Font FontHot;
		public double? WidthFactor;
		/// <summary>
		/// IsPressed is set on mouse down and cleared on mouse up; IsHot records whether the
		/// pointer is inside ClientRectangle.
		/// </summary>
		bool IsPressed = false;
		bool IsHot = false;
		CheckState checkState;
		/// <summary>
		/// Bitmap cache: each field is filled by its matching getter when null and cleared together
		/// by DisposeImages.
		/// </summary>
		Bitmap imgDisabled;
		Bitmap imgDisabledButton;
		Bitmap imgEnabled;
		Bitmap imgChecked;
		Bitmap imgIndeterminate;
		Bitmap imgHotChecked;
		Bitmap imgHotIndeterminate;
		Bitmap imgHotUnchecked;
		bool useBackColor;
		bool showDottedFocusRectangle;
		bool checkOnClick;
		bool triState;
		/// <summary>
		/// The bitmap last painted, which GetPreferredSize reuses; it points at one of the cached
		/// bitmaps, so DisposeImages clears it too.
		/// </summary>
		Image image;

		#endregion

		#region Constructor

		/// <summary>
		/// Create a new instance
		/// </summary>
		/// <param name="font">font used when in the unchecked state</param>
		/// <param name="fontHot">font used when in the hot--checked or unchecked--state</param>
		/// <param name="glyphText">text to display as the image in all 4 states</param>
		public SnapButton(Font font, Font fontHot, string glyphText) {
			this.SuspendLayout();
			this.Font = font;
			this.FontHot = fontHot;
			this.GlyphText = glyphText;
			this.DoubleBuffered = true;
			// The field already defaults to Unchecked, so this assignment hits the setter's early
			// return and raises no CheckChanged.
			this.CheckState = CheckState.Unchecked;
			this.CheckOnClick = true;
			// ResizeRedraw matters because the glyph is centred on the current Size; without it, a
			// resize would leave the glyph off-centre.
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// create an instance that looks like a bold X
		/// </summary>
		/// <param name="fontSize">font size</param>
		/// <param name="invertColors">make the button have a dark background and white text</param>
		/// <param name="fontStyleHot">style to use when in the checked state</param>
		public static SnapButton CreateDeleteButton(float fontSize, bool invertColors = false, FontStyle fontStyleHot = FontStyle.Regular) {
			// The glyph list runs parallel to the families, while one size and one style are
			// supplied for every candidate.
			string[] families = { "Segoe UI Symbol", "Wingdings 2", "Webdings", "Segoe UI Semibold", SystemFonts.MenuFont.Name };
			string[] glyphs = { "✘", "Ð", "r", "x", "x" };
			float[] fontSizes = { fontSize };
			FontStyle[] fontStyles = { FontStyle.Regular };
			Font regular;
			string glyph;
			FontEx.CreateFont(families, fontSizes, fontStyles, glyphs, out regular, out glyph);
			SnapButton btn = CreateSnapButton(regular, glyph, fontStyleHot, invertColors);
			btn.Cursor = Cursors.Arrow;
			btn.BackColor = Color.White;
			btn.UseBackColor = true;
			btn.WidthFactor = 0;
			return btn;
		}

		/// <summary>
		/// Builds the control directly, so there is no hot font, Appearance stays Normal and
		/// ForeColors stays null. Only the background changes between states, and hovering over an
		/// unchecked button shows the Checked colour.
		/// </summary>
		public static SnapButton CreateEyeballButton(float fontSize) {
			string[] families = { "Segoe UI Symbol", "Webdings", SystemFonts.MenuFont.Name };
			string[] glyphs = { "\uE18B", "N", "Q" };
			float[] fontSizes = { fontSize, fontSize + 4, fontSize };
			FontStyle[] fontStyles = { FontStyle.Regular, FontStyle.Regular };
			Font regular;
			string glyph;
			FontEx.CreateFont(families, fontSizes, fontStyles, glyphs, out regular, out glyph);
			SnapButton btn = new SnapButton(regular, null, glyph);
			btn.BackColors = SnapColors.GetProfessionalColors(true);
			btn.BackColors.HotUnchecked = btn.BackColors.Checked;
			return btn;
		}

		/// <summary>
		/// create an instance that looks like a folder icon
		/// </summary>
		/// <param name="fontSize">font size</param>
		/// <param name="invertColors">make the button have a dark background and white text</param>
		/// <param name="fontStyleHot">style to use when in the checked state</param>
		public static SnapButton CreateFolderButton(float fontSize, bool invertColors = false, FontStyle fontStyleHot = FontStyle.Regular) {
			string[] families = { "Segoe UI Symbol", "Wingdings", SystemFonts.MessageBoxFont.Name };
			string[] glyphs = { "📂", "1", "[...]" };
			float[] fontSizes = { fontSize + 4, fontSize + 4, fontSize + 2 };
			FontStyle[] fontStyles = { FontStyle.Regular, FontStyle.Regular, FontStyle.Regular };
			Font regular;
			string glyph;
			FontEx.CreateFont(families, fontSizes, fontStyles, glyphs, out regular, out glyph);
			SnapButton btn = CreateSnapButton(regular, glyph, fontStyleHot, invertColors);
			btn.Cursor = Cursors.Hand;
			return btn;
		}

		/// <summary>
		/// create an instance that looks like a roman i (for information)
		/// </summary>
		/// <param name="fontSize">font size</param>
		/// <param name="invertColors">make the button have a dark background and white text</param>
		/// <param name="fontStyleHot">style to use when in the checked state</param>
		public static SnapButton CreateInfoButton(float fontSize, bool invertColors = false, FontStyle fontStyleHot = FontStyle.Regular) {
			string[] families = { "Segoe UI Symbol", "Webdings", SystemFonts.MessageBoxFont.Name };
			string[] glyphs = { "\uE2C0", "i", "i" };
			float[] fontSizes = { fontSize, fontSize + 4, fontSize + 2 };
			FontStyle[] fontStyles = { FontStyle.Regular, FontStyle.Regular, FontStyle.Italic | fontStyleHot };
			Font regular;
			string glyph;
			FontEx.CreateFont(families, fontSizes, fontStyles, glyphs, out regular, out glyph);
			SnapButton btn = CreateSnapButton(regular, glyph, fontStyleHot, invertColors);
			btn.Cursor = Cursors.Hand;
			return btn;
		}

		/// <summary>
		/// create an instance that looks like a pencil (for edit)
		/// </summary>
		/// <param name="fontSize">font size</param>
		/// <param name="invertColors">make the button have a dark background and white text</param>
		/// <param name="readOnly">if true the icon will look like a magnifying glass (for a read-only tooltip)</param>
		public static SnapButton CreateEditButton(float fontSize, bool invertColors = false, bool readOnly = false) {
			string[] families = { "Segoe UI Symbol", "Marlett", "Wingdings 2", SystemFonts.MessageBoxFont.Name };
			string[] glyphs = { "\uE104", "1", "!", "#" };
			// readOnly swaps in a different glyph list; the next line adds 1 to the first size in
			// that case.
			if (readOnly) {
				glyphs = new string[] { "🔎", "1" };
			}
			float[] fontSizes = { fontSize + (readOnly ? 1 : 0), fontSize + 2, fontSize + 2, fontSize + 2 };
			FontStyle[] fontStyles = { FontStyle.Regular, FontStyle.Regular, FontStyle.Regular, FontStyle.Regular };
			Font regular;
			string glyph;
			FontEx.CreateFont(families, fontSizes, fontStyles, glyphs, out regular, out glyph);
			return CreateSnapButton(regular, glyph, FontStyle.Regular, invertColors);
		}

		/// <summary>
		/// Shared setup for the factories: derives the hot font with the requested style, uses
		/// Button appearance with a focus rectangle, and applies the link colour sets.
		/// </summary>
		static SnapButton CreateSnapButton(Font f, string text, FontStyle fontStyleHot, bool invertColors) {
			Font fontHot = FontEx.NewStyle(f, fontStyleHot);
			SnapButton btn = new SnapButton(f, fontHot, text);
			btn.ShowDottedFocusRectangle = true;
			btn.Appearance = Appearance.Button;
			// The inverted look uses link backgrounds with white glyphs. Checked and Indeterminate
			// foregrounds stay empty, so GetColor falls back to ForeColor, which is also set to
			// white.
			if (invertColors) {
				btn.BackColors = SnapColors.GetLinkColors(true);
				btn.ForeColor = Color.White;
				SnapColors fore = new SnapColors(false);
				btn.ForeColors = fore;
				fore.Unchecked = Color.White;
				fore.HotUnchecked = Color.White;
				fore.HotChecked = Color.White;
			}
			else {
				btn.ForeColors = SnapColors.GetLinkColors(false);
			}
			return btn;
		}

		#endregion

		#region Properties

		/// <summary>
		/// true to draw our own background color instead of Control.backColor
		/// </summary>
		public bool UseBackColor {
			get { return useBackColor; }
			set { useBackColor = value; }
		}

		/// <summary>
		/// Assigning the current value does nothing, so repeated assignments neither raise the
		/// event nor repaint.
		/// </summary>
		public CheckState CheckState {
			get { return checkState; }
			set {
				if (value == checkState)
					return;
				checkState = value;
				if (CheckChanged != null)
					CheckChanged(this, new CheckStateEventArgs(value));
				this.Invalidate();
			}
		}
		public bool ShowDottedFocusRectangle {
			get { return showDottedFocusRectangle; }
			set { showDottedFocusRectangle = value; }
		}

		public bool CheckOnClick {
			get { return checkOnClick; }
			set { checkOnClick = value; }
		}

		public bool TriState {
			get { return triState; }
			set { triState = value; }
		}

		/// <summary>
		/// shortcut for checking if 'checkedState == CheckedState.Checked
		/// </summary>
		public bool Checked {
			get { return CheckState == CheckState.Checked; }
			set {
				// false always maps to Unchecked, so assigning Checked = false to an Indeterminate
				// button makes it Unchecked.
				this.CheckState = value ? CheckState.Checked : CheckState.Unchecked;
				this.Invalidate();
			}
		}

		Image Image {
			get { return image; }
			set { image = value; }
		}

		#endregion

		#region OnXXX

		/// <summary>
		/// Resizes FontHot to the new Font size, then drops every cached bitmap because they were
		/// drawn with the old fonts.
		/// </summary>
		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			// our hot fonts
			if (this.FontHot != null)
				this.FontHot = FontEx.NewSize(this.FontHot, this.Font.Size);
			DisposeImages();
		}

		#endregion

		#region Painting

		/// <summary>
		/// In SnapColors an empty Color means "not set", so the fallback is used instead.
		/// </summary>
		static Color GetColor(Color color, Color fallbackColor) {
			return color.IsEmpty ? fallbackColor : color;
		}

		Bitmap ImageDisabled {
			get {
				if (imgDisabled == null) {
					// Glyph in the disabled colour (default GrayText) with no background, used
					// when the parent is disabled or missing.
					Color col = this.ForeColors != null && !this.ForeColors.Disabled.IsEmpty ? this.ForeColors.Disabled : SystemColors.GrayText;
					imgDisabled = BitmapUtil.CreateIcon(GlyphText, this.Font, col, null, DrawMethod.Graphics);
				}
				return imgDisabled;
			}
		}

		Bitmap ImageDisabledButton {
			get {
				// Used when this control is disabled but its parent is enabled. Its background
				// comes from BackColors.Unchecked, else from BackColor when UseBackColor is on,
				// else none.
				if (imgDisabledButton == null) {
					Color col = this.ForeColors != null && !this.ForeColors.Disabled.IsEmpty ? this.ForeColors.Disabled : SystemColors.GrayText;
					Color? bg = null;
					if (this.BackColors != null && !this.BackColors.Unchecked.IsEmpty)
						bg = this.BackColors.Unchecked;
					else if (this.UseBackColor && !this.BackColor.IsEmpty)
						bg = this.BackColor;
					imgDisabledButton = BitmapUtil.CreateIcon(GlyphText, this.Font, col, bg, DrawMethod.Graphics);
				}
				return imgDisabledButton;
			}
		}

		Bitmap ImageEnabled {
			get {
				if (imgEnabled == null) {
					// Foreground is resolved in this order: ForeColors.Unchecked, then ForeColor,
					// then SystemColors.ControlText.
					Color col;
					if (this.ForeColors != null && !this.ForeColors.Unchecked.IsEmpty)
						col = this.ForeColors.Unchecked;
					else if (!this.ForeColor.IsEmpty)
						col = this.ForeColor;
					else
						col = SystemColors.ControlText;

					Color? bgCol = null;
					if (this.BackColors != null && !this.BackColors.Unchecked.IsEmpty)
						bgCol = this.BackColors.Unchecked;
					else if (this.UseBackColor && !this.BackColor.IsEmpty)
						bgCol = this.BackColor;
					imgEnabled = BitmapUtil.CreateIcon(GlyphText, this.Font, col, bgCol, DrawMethod.Graphics);
				}
				return imgEnabled;
			}
		}
		Bitmap ImageHotChecked {
			get {
				if (imgHotChecked == null) {
					// Unlike ImageEnabled, the hot and checked images get no baked-in background.
					imgHotChecked = CreateImage(GlyphTextHotChecked, GlyphText, FontHot ?? this.Font, GetColor(this.ForeColors.HotChecked, this.ForeColor));
				}
				return imgHotChecked;
			}
		}
		Bitmap ImageHotUnchecked {
			get {
				if (imgHotUnchecked == null) {
					imgHotUnchecked = CreateImage(GlyphTextHotUnchecked, GlyphText, FontHot ?? this.Font, GetColor(this.ForeColors.HotUnchecked, this.ForeColor));
				}
				return imgHotUnchecked;
			}
		}
		Bitmap ImageHotIndeterminate {
			get {
				if (imgHotIndeterminate == null) {
					imgHotIndeterminate = CreateImage(GlyphTextHotIndeterminate, GlyphText, FontHot ?? this.Font, GetColor(this.ForeColors.HotIndeterminate, this.ForeColor));
				}
				return imgHotIndeterminate;
			}
		}
		Bitmap ImageIndeterminate {
			get {
				if (imgIndeterminate == null) {
					imgIndeterminate = CreateImage(GlyphTextIndeterminate, GlyphText, this.Font, GetColor(this.ForeColors.Indeterminate, this.ForeColor));
				}
				return imgIndeterminate;
			}
		}
		Bitmap ImageChecked {
			get {
				if (imgChecked == null) {
					imgChecked = CreateImage(GlyphTextChecked, GlyphText, this.Font, GetColor(this.ForeColors.Checked, this.ForeColor));
				}
				return imgChecked;
			}
		}
		/// <summary>
		/// An empty primary glyph falls back. For example, with GlyphTextChecked null, ImageChecked
		/// draws GlyphText in the Checked colour.
		/// </summary>
		static Bitmap CreateImage(string primaryText, string fallbackText, Font font, Color? foreColor) {
			string str = primaryText;
			if (string.IsNullOrEmpty(str))
				str = fallbackText;
			return BitmapUtil.CreateIcon(str, font, foreColor, null, DrawMethod.Graphics);
		}

		/// <summary>
		/// Adds a one-pixel margin on each side of the image. For example, a 14x16 glyph bitmap
		/// gives a preferred size of 16x18.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize) {
			Image img = Image;
			if (img == null) {
				img = this.Enabled ? ImageEnabled : ImageDisabled;
			}
			Size pref = img.Size;
			// leave a 1 pixel padding around the image
			pref.Width += 2;
			pref.Height += 2;
			return pref;
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			IsPressed = true;
			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			// Toggles only if the press began on this control and the release lands inside it;
			// releasing outside cancels the change.
			if (CheckOnClick && IsPressed && ClientRectangle.Contains(e.Location))
				DoClick();
			IsPressed = false;
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			IsHot = false;
			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			Point loc = e.Location;
			bool b = ClientRectangle.Contains(loc);
			// Repaints only when the hover flag flips, not on every mouse move.
			if (b != IsHot) {
				IsHot = b;
				this.Invalidate();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			// The keyboard path toggles without consulting CheckOnClick and raises Click itself
			// through InvokeOnClick.
			if (e.KeyCode == Keys.Space) {
				DoClick();
				InvokeOnClick(this, e);
			}
		}

		protected void DoClick() {
			this.CheckState = NextState;
			this.Invalidate();
		}

		/// <summary>
		/// With TriState on, the cycle is Unchecked, then Checked, then Indeterminate, then back to
		/// Unchecked. Otherwise Checked becomes Unchecked and anything else, Indeterminate
		/// included, becomes Checked.
		/// </summary>
		protected CheckState NextState {
			get {
				if (TriState) {
					switch (CheckState) {
						case CheckState.Unchecked: return CheckState.Checked;
						case CheckState.Checked: return CheckState.Indeterminate;
						default: return CheckState.Unchecked;
					}
				}
				else
					return CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
			}
		}

		/// <summary>
		/// Snapshots the button's live hover, focus, press and enabled state, then defers to the
		/// overload below.
		/// </summary>
		public static void GetImageAndBackgroundColor(SnapButton btn, out Bitmap img, out Color bg) {
			bool enabled_ = btn.Enabled;
			bool isHot_ = btn.IsHot;
			bool isFocused = btn.Focused;
			bool isPressed = btn.IsPressed;
			GetImageAndBackgroundColor(btn, enabled_, isHot_, isFocused, isPressed, out img, out bg);
		}

		/// <summary>
		/// Lets a caller ask how the button would look under any combination of enabled, hover,
		/// focus and press.
		/// </summary>
		public static void GetImageAndBackgroundColor(SnapButton btn, bool enabled, bool isHot, bool isFocused, bool isPressed, out Bitmap img, out Color bg) {
			SnapColors backCol = btn.BackColors;
			SnapColors foreCol = btn.ForeColors;
			Appearance appearanace = btn.Appearance;
			Color back = btn.BackColor;

			// which checkState to use for appearance?
			CheckState btnState = btn.CheckState;
			// Worked out up front so a press held over the control can preview the result before
			// release.
			CheckState nextState = btn.NextState;

			if (enabled) {
				if (backCol != null) {
					SnapColors bkCols = backCol;
					// Button appearance ignores the check state: while hot or focused it shows
					// HotChecked if pressed, else HotUnchecked; otherwise it shows Unchecked, or
					// BackColor when that is empty.
					if (appearanace == Appearance.Button) {
						if (isHot || isFocused) {
							bg = isPressed ? bkCols.HotChecked : bkCols.HotUnchecked;
						}
						else
							bg = (bkCols.Unchecked.IsEmpty ? back : bkCols.Unchecked);
					}
					else {
						// For example, with TriState off, a Checked button pressed with the
						// pointer still over it shows HotUnchecked. If the pointer has left, it
						// keeps the hot colour of its current state.
						if (isHot || isFocused || isPressed) {
							// use the nextState for deciding background color
							if (isPressed && isHot)
								btnState = nextState;
							if (btnState == CheckState.Checked)
								bg = bkCols.HotChecked;
							else if (btnState == CheckState.Indeterminate)
								bg = bkCols.HotIndeterminate;
							else
								bg = bkCols.HotUnchecked;
						}
						else {
							if (btnState == CheckState.Checked)
								bg = bkCols.Checked;
							else if (btnState == CheckState.Indeterminate)
								bg = bkCols.Indeterminate;
							else
								bg = (bkCols.Unchecked.IsEmpty ? back : bkCols.Unchecked);
						}
					}
				}
				else
					bg = back;

				// Without ForeColors there is a single enabled bitmap, so the glyph looks the same
				// in every enabled state.
				if (foreCol == null) {
					img = btn.ImageEnabled;
				}
				else {
					if (appearanace == Appearance.Button) {
						if (isHot || isFocused) {
							img = isPressed ? btn.ImageHotChecked : btn.ImageHotUnchecked;
						}
						else {
							img = btn.ImageEnabled;
						}
					}
					else {
						if (isHot || isFocused || isPressed) {
							// use the nextState for deciding the image
							if (isPressed && isHot)
								btnState = nextState;
							if (btnState == CheckState.Checked)
								img = btn.ImageHotChecked;
							else if (btnState == CheckState.Indeterminate)
								img = btn.ImageHotIndeterminate;
							else
								img = btn.ImageHotUnchecked;
						}
						else {
							if (btnState == CheckState.Checked)
								img = btn.ImageChecked;
							else if (btnState == CheckState.Indeterminate)
								img = btn.ImageIndeterminate;
							else
								img = btn.ImageEnabled;
						}
					}
				}
			}
			else {
				// A disabled button inside an enabled parent draws ImageDisabledButton on the
				// parent's background. Otherwise it draws ImageDisabled on BackColors.Disabled,
				// falling back to SystemColors.Control.
				Control parent = btn.GetParent();
				if (parent != null && parent.Enabled) {
					img = btn.ImageDisabledButton;
					bg = parent.BackColor;
				}
				else {
					img = btn.ImageDisabled;
					if (backCol == null || backCol.Disabled.IsEmpty)
						bg = (parent == null || !parent.Enabled ? SystemColors.Control : parent.BackColor);
					else
						bg = backCol.Disabled;
				}
			}
		}

		bool IsParentEnabled() {
			Control parent = GetParent();
			return parent == null || parent.Enabled;
		}

		/// <summary>
		/// Handle must not be read before the handle exists or after disposal, so the managed
		/// Parent is used then. Otherwise it climbs native parents until one maps to a WinForms
		/// Control, returning null if none does.
		/// </summary>
		Control GetParent() {
			if (!this.IsHandleCreated || this.IsDisposed)
				return this.Parent;
			for (IntPtr parentHandle = GetParent(this.Handle); parentHandle != IntPtr.Zero; parentHandle = GetParent(parentHandle)) {
				Control p = Control.FromHandle(parentHandle);
				if (p != null)
					return p;
			}
			return null;
		}

		protected override void OnPaint(PaintEventArgs pevent) {
			base.OnPaint(pevent);

			if (!this.Visible)
				return;

			Color bg;
			Bitmap img = null;
			GetImageAndBackgroundColor(this, out img, out bg);

			// Records the painted bitmap so GetPreferredSize measures what is actually shown.
			this.Image = img;

			Graphics g = pevent.Graphics;
			g.Clear(bg);

			Size imgSz = img.Size;
			Size sz = this.Size;

			// the x,y start positions to draw the image
			int x = (int)Math.Ceiling(1.0 * (sz.Width - imgSz.Width) / 2);
			int y = (int)Math.Floor(1.0 * (sz.Height - imgSz.Height) / 2);
			// see if the image is larger than the size of the control
			if (x < 0) x = 0;
			if (y < 0) y = 0;

			g.DrawImageUnscaled(img, x, y);

			// The focus rectangle covers the whole client area and is drawn only when
			// ShowDottedFocusRectangle is on.
			if (this.ShowDottedFocusRectangle && this.Focused)
				ControlPaint.DrawFocusRectangle(g, new Rectangle(0, 0, sz.Width, sz.Height));
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			DisposeImages();
		}

		/// <summary>
		/// Each field receives what IDisposableEx.Dispose returns, and a getter rebuilds its bitmap
		/// only when the field is null.
		/// </summary>
		void DisposeImages() {
			this.imgDisabled = IDisposableEx.Dispose(this.imgDisabled);
			this.imgDisabledButton = IDisposableEx.Dispose(this.imgDisabledButton);
			this.imgEnabled = IDisposableEx.Dispose(this.imgEnabled);
			this.imgChecked = IDisposableEx.Dispose(this.imgChecked);
			this.imgIndeterminate = IDisposableEx.Dispose(this.imgIndeterminate);
			this.imgHotChecked = IDisposableEx.Dispose(this.imgHotChecked);
			this.imgHotIndeterminate = IDisposableEx.Dispose(this.imgHotIndeterminate);
			this.imgHotUnchecked = IDisposableEx.Dispose(this.imgHotUnchecked);
			this.Image = null;
		}
		#endregion

		#region ToString

		public override string ToString() {
			// Returns the glyph text, so the button shows up by its glyph in lists and debugging.
			return GlyphText;
		}

		#endregion

	}

	/// <summary>
	/// Immutable payload for CheckChanged; Checked is true only for CheckState.Checked.
	/// </summary>
	public class CheckStateEventArgs : EventArgs {
		CheckState checkState;

		public CheckState CheckState { get { return checkState; } private set { checkState = value; } }

		public CheckStateEventArgs(CheckState checkState) {
			this.CheckState = checkState;
		}

		public bool Checked {
			get { return CheckState == CheckState.Checked; }
		}
	}

	/// <summary>
	/// One colour per state; members left as Color.Empty count as unset, and consumers fall back to
	/// other colours.
	/// </summary>
	public class SnapColors {
		// colors for each checkstate
		public Color Unchecked;
		public Color Checked;
		public Color Indeterminate;
		public Color HotUnchecked;
		public Color HotChecked;
		public Color HotIndeterminate;
		public Color Disabled;

		/// <summary>
		/// back picks the Disabled default: Control for a background set, GrayText for a foreground
		/// set.
		/// </summary>
		public SnapColors(bool back) {
			Disabled = back ? SystemColors.Control : SystemColors.GrayText;
		}

		public static SnapColors GetProfessionalColors(bool back) {
			// Unchecked is left empty here, so the unchecked background falls back to the button's
			// BackColor.
			return new SnapColors(back) {
				Checked = Color.FromArgb(196, 225, 255),
				HotChecked = Color.FromArgb(153, 204, 255),
				HotUnchecked = Color.Gainsboro,
				HotIndeterminate = Color.FromArgb(0x78, 0x78, 0x78),
				Indeterminate = Color.FromArgb(0xa3, 0xa3, 0xa3)
			};
		}

		/// <summary>
		/// a set of colors that works well for color-by-value images of links and chevrons
		/// </summary>
		public static SnapColors GetLinkColors(bool back) {
			// Only the unchecked and hot states are set; Checked and Indeterminate stay empty and
			// fall back through GetColor.
			return new SnapColors(back) {
				Unchecked = Color.FromArgb(0, 97, 158),
				HotUnchecked = Color.FromArgb(0, 132, 214),
				HotChecked = Color.FromArgb(105, 210, 231)
			};
		}
	}
}
