using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Quarelix.Core.Win32;
using System.Drawing;
using System.Collections;

namespace Quarelix.Core.UI
{
    /// <summary>The base class for a set of MessageBoxCustomControl objects<br/>
    /// if you need any mechanism for click operations on your custom controls then subclass MessageBoxCustomControls to wire in the click operations</summary>
    public class MessageBoxCustomControls : IDisposable
    {
        // --- Win32 functions ---

        // IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        // BOOL GetWindowRect(HWND hWnd, LPRECT lpRect);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        // BOOL ClientToScreen(IntPtr hWnd, out POINT pPoint);
        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref Point pPoint);
        
        // BOOL GetClientRect(HWND hWnd, LPRECT lpRect)
        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

        // int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
        [DllImport("user32.dll")]
        private static extern int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        // --- properties ---

        /// <summary>the difference in height in pixels that each client control is translated from the original dialog box (which is taller than the original)</summary>
        public virtual int WindowHeightDelta { get; set; }

        /// <summary>the difference between the Y value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateYButtons { get; set; }

        /// <summary>the difference between the Y value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateYIcon { get; set; }

        /// <summary>the difference between the Y value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateYMessageText { get; set; }

        /// <summary>the difference between the X value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateXButtons { get; set; }

        /// <summary>the difference between the X value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateXIcon { get; set; }

        /// <summary>the difference between the X value of a custom control and a control from the original dialog box added to it</summary>
        public virtual int TranslateXMessageText { get; set; }

        /// <summary>defaults to System.Drawing.SystemColors.Control</summary>
        public virtual Color BaseBoardColor { get; set; }

        // --- fields ---

        /// <summary>The control upon which the button controls in the message box rest.</summary>
        internal Control BaseBoardControl = null;

        /// <summary>An ordered collection of MessageBoxCustomControl</summary>
        private List<MessageBoxCustomControl> CustomControls = new List<MessageBoxCustomControl>();

        /// <summary>Handles for the MessageBox (not one of the custom controls)</summary>
        internal MessageBoxHandles handles = null;

        /// <summary>
        /// Set by BeforeCustomControlLayout; until then translate requests are queued instead of
        /// applied.
        /// </summary>
        internal bool LayoutDone = false;

        /// <summary>
        /// Requests are kept in the order they arrive and applied in that order once layout starts.
        /// </summary>
        private List<TranslateReq> pendingTranlateReqs = new List<TranslateReq>();

        /// <summary>
        /// With no call to SetInitialFocus, focus goes to the rightmost button.
        /// </summary>
        private MBElement initialFocusElement = MBElement.RightmostButton;

        private Control initialFocusControl = null;

        // --- subclasses ---

        private class TranslateReq
        {
            public int dx;
            public int dy;
            public MBElement e;
            public TranslateReq(int dx, int dy, MBElement e)
            {
                this.dx = dx;
                this.dy = dy;
                this.e = e;
            }
        }

        // --- constructors ---

        /// <summary>Default no-arg constructor<br/>
        /// Sets BaseBoardColor to System.Drawing.SystemColors.Control</summary>
        public MessageBoxCustomControls()
        {
            BaseBoardColor = SystemColors.Control;
        }

        // --- methods ---

        /// <summary>Adds a control to the ordered collection<br/>
        /// custom controls are stored in the object in the order they are added</summary>
        /// <param name="item">the control to be displayed in the window</param>
        /// <param name="hAnchor">the horizontal anchor, default = MBElement.RightmostButton</param>
        /// <param name="hAlign">the horizontal alignment, default = MBHAlign.Right</param>
        /// <param name="vAnchor">the vertical anchor, default = MBElement.RightmostButton</param>
        /// <param name="vPlacement">the vertical placement, default = MBVPlacement.Below</param>
        public virtual void Add(Control item, MBElement hAnchor = MBElement.RightmostButton, MBHAlign hAlign = MBHAlign.Right, MBElement vAnchor = MBElement.RightmostButton, MBVPlacement vPlacement = MBVPlacement.Below)
        {
            CustomControls.Add(new MessageBoxCustomControl(item, hAnchor, hAlign, vAnchor, vPlacement));
        }

        public MessageBoxCustomControl this [int index]
        { 
            get 
            {
                return CustomControls[index];
            } 
        }

        public int Count
        {
            get { return CustomControls.Count; }
        }

        /// <summary>Returns an enumertor over the ordered collection of controls</summary>
        public virtual IEnumerator<MessageBoxCustomControl> GetEnumerator()
        {
            return CustomControls.GetEnumerator();
        }

        /// <summary>Called before the custom control layout is done<br/>
        /// Marks the layout as done and processes any pending translate requests.<br/>
        /// Subclasses can override this method.</summary>
        /// <param name="handles">The handles for the MessageBox (not one of the custom controls)</param>
        public virtual void BeforeCustomControlLayout(MessageBoxHandles handles)
        {
            LayoutDone = true;
            
            // process any pendingTranslateReqs among the handles corresponding to the controls that will have layout done
            if (pendingTranlateReqs.Count > 0)
            {
                ProcessTranslateReq(pendingTranlateReqs);
                pendingTranlateReqs.Clear();
            }
        }

        /// <summary>Called after the custom control layout is done</summary>
        /// <param name="handles">The handles for the MessageBox (not one of the custom controls)</param>
        public virtual void AfterCustomControlLayout(MessageBoxHandles handles)
        {
        }

        /// <summary>
        /// Choosing an element clears any control chosen earlier, so the element wins.
        /// </summary>
        public virtual void SetInitialFocus(MBElement element)
        {
            initialFocusElement = element;
            initialFocusControl = null;
        }

        /// <summary>
        /// A control chosen here takes precedence over any element, because SetFocusInternal checks
        /// the control first.
        /// </summary>
        public virtual void SetInitialFocus(Control control)
        {
            initialFocusControl = control;
        }

        /// <summary>
        /// Needs handles to be set when no control was chosen, since the element path reads handles
        /// without a null check.
        /// </summary>
        internal virtual void SetFocusInternal()
        {
            if (initialFocusControl != null)
                SetFocus(initialFocusControl.Handle);
            else
                SetFocus(handles.GetHandle(initialFocusElement));
        }

        /// <summary>Translate one of MessageBoxEx's own constituent controls<br/>
        /// Translation work is delayed until layout is done, calling this method at the right time during initialization is no issue<br/>
        /// Pass zero in both dx or dy to cancel a pending translate request</summary>
        /// <param name="e">The element to be translated</param>
        /// <param name="dx">The delta-X to add to the location of the element</param>
        /// <param name="dy">The delta-Y to add to the location of the element</param>
        public virtual void TranslateElement(MBElement e, int dx, int dy)
        {
            // Zero in both deltas cancels instead of moving, so a genuine zero move can't be
            // queued.
            if (dx == 0 && dy == 0)
            {
                // remove all pending requests for the given element
                for (int i = pendingTranlateReqs.Count - 1; i >= 0; i--)
                {
                    if (pendingTranlateReqs[i].e == e)
                        pendingTranlateReqs.RemoveAt(i);
                }
            }
            else
            {
                TranslateReq req = new TranslateReq(dx, dy, e);
                // Applied at once only when handles exist and layout has started; otherwise it
                // waits for BeforeCustomControlLayout.
                if (handles == null || !LayoutDone)
                    pendingTranlateReqs.Add(req);
                else
                    ProcessTranslateReq(new TranslateReq[] { req });
            }
        }

        /// <summary>
        /// The window rect is read once per batch, so every request in the batch is measured
        /// against the same frame.
        /// </summary>
        private void ProcessTranslateReq(IList<TranslateReq> reqs)
        {
            RECT r = new RECT(); // messagebox window rect
            GetWindowRect(handles.MessageBoxHWnd, ref r);
            foreach (TranslateReq translateReq in reqs)
                TranslateInternal(r, new MBElement[] { translateReq.e }, translateReq.dx, translateReq.dy);
        }

        // helper for the 'after layout' BeforeCustomControlLayout
        internal void TranslateInternal(RECT r, IList<MBElement> elements, int dx, int dy)
        {
            // Same zero-delta rule as TranslateElement: nothing to move.
            if (dy == 0 && dx == 0)
                return;
            MessageBoxCustomControls obj = this;

            Point origin;
            origin = new Point();

            // messagebox client rect origin
            ClientToScreen(obj.handles.MessageBoxHWnd, ref origin);

            // distance between the origin of a client rect in screen coordinates and origin of a full window rect
            int cx = origin.X - r.X;
            // cx and cy measure the frame from the window's outer corner to its client origin,
            // such as a border and title bar, so screen coordinates can be turned into client
            // ones.
            int cy = origin.Y - r.Y;

            // translate the elements
            // stop at the first element without a handle or with the same handle as the previous one
            IntPtr prevH = IntPtr.Zero;
            foreach (MBElement e in elements)
            {
                IntPtr h = obj.handles.GetHandle(e); // messagebox window
                // A repeated handle means two elements resolved to the same control, such as
                // LeftmostButton and Button1 when only one button exists, so it is not moved
                // twice.
                if (h == prevH || h == IntPtr.Zero)
                {
                    break;
                }
                RECT rr = new RECT(); // button rect
                GetWindowRect(h, ref rr);

                // position of the button in window client rect coordinates -- the w and h should stay the same
                int x = rr.X - r.X - cx + dx;
                // MoveWindow takes coordinates relative to the parent's client area. For example,
                // a button at screen Y 500 in a window at Y 300 with a 30 pixel frame, dy 10,
                // gives 500-300-30+10 = 180.
                int y = rr.Y - r.Y - cy + dy;

                MoveWindow(h, x, y, rr.Width, rr.Height, true);

                prevH = h;
            }
        }

        /// <summary>calls IDisposable.Dispose on each control added to the ordered collection</summary>
        public virtual void Dispose()
        {
            // Owns and disposes every added control and the base board, so callers must not reuse
            // them afterwards.
            foreach (MessageBoxCustomControl c in CustomControls)
                c.Item.Dispose();
            if (BaseBoardControl != null)
                BaseBoardControl.Dispose();
        }
    }

    /// <summary>A custom control to be added to a message box, together with its anchoring and placement.</summary>
    public class MessageBoxCustomControl
    {
        /// <summary>the custom control, such as a TreeView, added to the message box object.</summary>
        public virtual Control Item { get; private set; }

        public virtual MBElement HAnchor { get; private set; }

        public virtual MBHAlign HAlign { get; private set; }

        public virtual MBElement VAnchor { get; private set; }

        public virtual MBVPlacement VPlacement { get; private set; }

        /// <summary>Constructor</summary>
        public MessageBoxCustomControl(Control item, MBElement hAnchor, MBHAlign hAlign, MBElement vAnchor, MBVPlacement vPlacement)
        {
            // Rejects a null control with an ArgumentException, not ArgumentNullException, naming
            // the parameter as its message.
            if (item == null)
                throw new ArgumentException("item");

            Item = item;

            HAnchor = hAnchor;
            HAlign = hAlign;
            VAnchor = vAnchor;
            VPlacement = vPlacement;
        }

    }
}
