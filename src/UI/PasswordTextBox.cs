using System;
using System.Windows.Forms;
using System.Drawing;

namespace Quarelix.Core.UI
{
    /// <summary>A TextBox that includes a "hold to see" button that turns the text readable when pressed.</summary>
    public class PasswordTextBox : TextBox
    {
        SnapButton eyeball = null;

        public PasswordTextBox()
        {
            // Starts masked; the eyeball button is the only shown way to unmask it.
            this.UseSystemPasswordChar = true;

            this.eyeball = SnapButton.CreateEyeballButton(this.Font.Size);
            this.eyeball.CheckChanged += new EventHandler<CheckStateEventArgs>(eyeball_CheckChanged);
            // Attaches the eyeball inside the text box; the 1d, 1d arguments are passed through to
            // TextBoxSnapEx as they stand.
            TextBoxSnapEx.Snap(this, this.eyeball, null, null, 1d, 1d);

            this.AutoSize = true;
            this.SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
        }

        void eyeball_CheckChanged(object sender, CheckStateEventArgs e)
        {
            // A checked, meaning pressed, eyeball shows the text, so the mask is the inverse of
            // the check state.
            this.UseSystemPasswordChar = !e.Checked;

            // Layout is suspended so the font swaps below don't make the parent lay out several
            // times over.
            Control parent = this.Parent;
            if (parent != null)
                parent.SuspendLayout();
            
            if (e.Checked)
            {
                // Scale the monospace font so the preferred height matches the one
                // with the password character

                Size nonMonospaceSize = this.GetPreferredSize(Size.Empty);
                Font monoFont = FontEx.New(FontFamily.GenericMonospace, this.Font.Size);
                this.Font = monoFont;
                Size monoSize = this.GetPreferredSize(Size.Empty);

                // Scaling by the height ratio keeps the box the same height in both modes. For
                // example, heights of 20 with the normal font and 25 with monospace give a factor
                // of 0.8.
                float factor = 1f * nonMonospaceSize.Height / monoSize.Height;
                this.Font = FontEx.New(FontFamily.GenericMonospace, factor * this.Font.Size);
                monoFont.Dispose();
            }
            else
                this.Font = null;

            // ResumeLayout(false) applies no layout straight away; the pending work runs on the
            // next layout pass.
            if (parent != null)
                parent.ResumeLayout(false);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return base.GetPreferredSize(proposedSize);
        }

        /// <summary>
        /// Redraws the eyeball on mouse move so it stays painted over the text box surface.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.eyeball.Invalidate();
        }

        /// <summary>The eyeball button, which indicates the state of the ShowPassword property.</summary>
        public Control ShowPasswordControl
        {
            get
            {
                return this.eyeball;
            }
        }

        /// <summary>True to reveal the return value of the Text property, False to hide it.</summary>
        public bool ShowPassword
        {
            get
            {
                return !this.UseSystemPasswordChar;
            }
            set
            {
                // Setting the property goes through the button, so CheckChanged updates both the
                // mask and the font.
                this.eyeball.Checked = value;
            }
        }
    }
}
