/*
 * A link label that shows the single character "i" in 20-point Webdings, docked right and sized to
 * its content. On mouse enter, LinkColor changes to HoverColor, and on mouse leave it changes
 * back. The focus-cue setting is fixed by the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarelix.Core.UI;

namespace Quarelix.Core.UI
{
    public class InfoLabel : LinkLabel
    {
        Color bk;
        Font fnt = null;
        Color oldLinkColor = System.Drawing.Color.Black;
        /// <summary>
        /// Returned by ShowFocusCues, so passing false to the constructor stops focus cues from
        /// being drawn on this label.
        /// </summary>
        bool _showFocusCues = true;

        public InfoLabel(bool showFocusCues = true)
        {
            fnt = FontEx.New("Webdings", 20);
            _showFocusCues = showFocusCues;

            Text = "i";

            LinkBehavior = LinkBehavior.NeverUnderline;

            BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SetAutoSizeMode(AutoSizeMode.GrowAndShrink);

            Font = fnt;
            TextAlign = ContentAlignment.BottomCenter;

            HoverColor = Color.FromArgb(0, 132, 214);
            ActiveLinkColor = Color.FromArgb(105, 210, 231);
            LinkColor = Color.FromArgb(0, 97, 158);
            VisitedLinkColor = LinkColor;
            ForeColor = LinkColor;
            Dock = System.Windows.Forms.DockStyle.Right;
        }

        protected override bool ShowFocusCues
        {
            get
            {
                return _showFocusCues;
            }
        }

        /// <summary>
        /// The constructor sets ForeColor equal to LinkColor, so saving ForeColor here gives leave
        /// the color to restore.
        /// </summary>
        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            oldLinkColor = ForeColor;
            LinkColor = HoverColor;
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            LinkColor = oldLinkColor;
        }

        /// <summary>
        /// A plain property over the bk field. An override changes the color that mouse enter
        /// applies.
        /// </summary>
        public virtual Color HoverColor
        {
            get
            {
                return bk;
            }
            set
            {
                bk = value;
            }
        }

        // hack
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Deferred until after the visibility change. It switches the anchor to top/right and
            // then restores Location so the anchor change does not move the label. Runs on every
            // visibility change that has a window handle to post to.
            if (!IsHandleCreated)
                return;
            BeginInvoke(new Action(() =>
            {
                Point p = Location;
                Anchor = AnchorStyles.Right | AnchorStyles.Top;
                Location = p;
            }));
        }
    }
}
