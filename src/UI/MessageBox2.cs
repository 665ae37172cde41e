/*
 * Wraps the WinForms MessageBox so a box can have custom button captions, a countdown on its
 * default button that closes the box, extra WinForms controls laid out inside it, its own
 * placement and, optionally, muted beeps. Each Show overload first calls Initialize, which records
 * the request in an MData and installs a WH_CALLWNDPROCRET hook on the calling thread, and then
 * blocks in MessageBox.Show. The hook, or a background thread that enumerates windows, finds the
 * #32770 dialog window and calls ApplyValues. ApplyValues resizes the dialog for custom controls,
 * rewrites button text, starts the countdown timer, and positions and activates the box. The
 * static dictHook map, shared with MData, keeps each hooked MData reachable until it unhooks. When
 * the countdown closes the box, the overloads that take a default button map the result to that
 * button.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.ComponentModel.Design;
using System.Collections;
using System.Security.Permissions;
using System.Timers;
using Quarelix.Core.Utils;
using Quarelix.Core.Win32;
using Quarelix.Core.Media;


namespace Quarelix.Core.UI {

    /// <summary>
    /// All per-box state lives in MData objects, plus the shared dictHook and DisableBeeps fields.
    /// The hook, the timer callbacks and the search thread all read and write an MData, so its
    /// fields are touched from several threads.
    /// </summary>
    public static class MessageBox2 {

        /// <summary>
        /// Values are numbered from 0 in declaration order, so HCBT_SETFOCUS is 9.
        /// </summary>
        public enum CbtHookAction : int {
            HCBT_MOVESIZE = 0,
            HCBT_MINMAX,
            HCBT_QS,
            HCBT_CREATEWND,
            HCBT_DESTROYWND,
            HCBT_ACTIVATE,
            HCBT_CLICKSKIPPED,
            HCBT_KEYSKIPPED,
            HCBT_SYSCOMMAND,
            HCBT_SETFOCUS
        }

        /// <summary>
        /// Managed signatures for native callbacks. A delegate handed to native code must stay
        /// reachable for as long as native code can call it, which is why enumProc and each MData's
        /// _hookProc are held in fields.
        /// </summary>
        private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
        private delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);
        private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);
        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        private delegate void TimerProc(IntPtr hWnd, uint uMsg, UIntPtr nIDEvent, uint dwTime);

        /// <summary>
        /// Sequential layout keeps the fields in the native CWPRETSTRUCT order, because
        /// MessageBoxHookProc reads this struct straight from the hook's lParam with
        /// Marshal.PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CWPRETSTRUCT {
            public IntPtr lResult;
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        };

        /// <summary>
        /// A hook of this type runs after the target window procedure has handled each message sent
        /// on the hooked thread.
        /// </summary>
        private const int WH_CALLWNDPROCRET = 12;

        private const uint REDRAW_FLAGS = 0x0501; // RDW_INVALIDATE | RDW_UPDATENOW | RDW_FRAME

        /// <summary>
        /// Returns the native thread id that SetWindowsHookEx and EnumThreadWindows expect, which
        /// is not the managed thread id.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref Point pPoint);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll")]
        private static extern int UnhookWindowsHookEx(IntPtr idHook);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxLength);

        /// <summary>
        /// Maps each installed hook handle to its MData. Initialize adds entries and Unhook removes
        /// them, both under a lock on this dictionary. Holding the MData here keeps its _hookProc
        /// delegate reachable while the hook is installed.
        /// </summary>
        private static Dictionary<IntPtr, MData> dictHook = new Dictionary<IntPtr, MData>();

        /// <summary>
        /// A static field so the callback delegate stays alive for every EnumChildWindows call made
        /// by GetChildWindows.
        /// </summary>
        private static EnumChildProc enumProc = new EnumChildProc(MessageBoxEnumProc);

        /// <summary>
        /// A global switch read by Initialize for every later call on any thread. It only has an
        /// effect for boxes with an Asterisk, Hand or Exclamation icon.
        /// </summary>
        public static bool DisableBeeps = false;

        /// <summary>
        /// Runs once before the class is first used. It creates a native window with an empty
        /// caption and then calls ReleaseHandle, which detaches the NativeWindow object from the
        /// handle without destroying the window.
        /// </summary>
        static MessageBox2() {
            NativeWindow nw = new NativeWindow();
            nw.CreateHandle(new CreateParams() { Caption = "" });
            nw.ReleaseHandle();
        }

        /// <summary>
        /// Shows an exception as a Hand-icon OK box. The text comes from
        /// ExceptionEx.GetAllMessages, and the arguments passed depend on whether ExceptionEx
        /// recognises the exception. The timeout and stack-trace parameters are passed through
        /// unchanged.
        /// </summary>
        public static void ShowError(Control c, Exception ex, string title = "Error", int timeoutMillis=0, StackTrace callingThreadStackTrace = null, int startFrameIndex = 0) {
            // A control that is not a form is replaced by its parent form. If FindForm returns
            // null, the box is shown with no owner.
            if (c != null && !(c is Form))
                c = c.FindForm();
            bool knownException = ExceptionEx.IsKnownException(ex);
            string msg = ExceptionEx.GetAllMessages(ex, !knownException, AppendStackTrace.YesIfUnknown, true, callingThreadStackTrace, startFrameIndex);

            string[] btnText = null;
            // Unknown exceptions get one replacement caption for the single OK button; known ones
            // keep the standard text.
            if (!knownException)
                btnText = new string[]{"Oops!"};

            Show(c, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Hand, null, timeoutMillis, btnText);
        }

        /// <summary>
        /// Every Show overload follows the same order: Initialize runs before MessageBox.Show so
        /// the hook exists before the dialog is created, and AfterShow runs after it. Overloads
        /// without a default-button argument return MessageBox.Show's result as it is, including
        /// when the countdown closed the box.
        /// </summary>
        public static DialogResult Show(string text, int timeoutMillis=0, params string[] buttonText) {
            Initialize(null/*owner*/, "", timeoutMillis, buttonText, MessageBoxIcon.None, MessageBoxButtons.OK);
            DialogResult rslt = MessageBox.Show(text);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(string text, string caption, int timeoutMillis=0, params string[] buttonText) {
            Initialize(null/*owner*/, caption, timeoutMillis, buttonText, MessageBoxIcon.None, MessageBoxButtons.OK);
            DialogResult rslt = MessageBox.Show(text, caption);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, int timeoutMillis=0, params string[] buttonText) {
            Initialize(null/*owner*/, caption, timeoutMillis, buttonText, MessageBoxIcon.None, buttons);
            DialogResult rslt = MessageBox.Show(text, caption, buttons);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeoutMillis=0, params string[] buttonText) {
            Initialize(null/*owner*/, caption, timeoutMillis, buttonText, icon, buttons);
            DialogResult rslt = MessageBox.Show(text, caption, buttons, icon);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, int timeoutMillis=0, params string[] buttonText) {
            // ValidateDefaultButton runs before MessageBox.Show and rewrites defaultButton through
            // ref, so the MData and the native box both get the corrected value.
            MData md = Initialize(null/*owner*/, caption, timeoutMillis, buttonText, icon, buttons, defaultButton: ValidateDefaultButton(buttons, ref defaultButton));
            DialogResult rslt = MessageBox.Show(text, caption, buttons, icon, defaultButton);
            // A timed-out box reports the default button's result. For example, YesNoCancel with
            // Button2 becomes DialogResult.No.
            if (md.MessageTimedOut)
                rslt = MapResult(rslt, buttons, defaultButton);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, int timeoutMillis=0, params string[] buttonText) {
            MData md = Initialize(null/*owner*/, caption, timeoutMillis, buttonText, icon, buttons, defaultButton: ValidateDefaultButton(buttons, ref defaultButton));
            DialogResult rslt = MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
            if (md.MessageTimedOut)
                rslt = MapResult(rslt, buttons, defaultButton);
            AfterShow();
            return rslt;
        }

        /// <summary>
        /// Owner overloads pass the owner to Initialize so MoveWindow can center the box on it. A
        /// null owner, or one without a handle, falls back to ScreenFromCursor placement.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, int timeoutMillis=0, params string[] buttonText) {
            Initialize(owner, "", timeoutMillis, buttonText, MessageBoxIcon.None, MessageBoxButtons.OK);
            DialogResult rslt = MessageBox.Show(owner, text);
            AfterShow();
            return rslt;
        }
            
        public static DialogResult Show(IWin32Window owner, string text, string caption, int timeoutMillis=0, params string[] buttonText) {
            Initialize(owner, caption, timeoutMillis, buttonText, MessageBoxIcon.None, MessageBoxButtons.OK);
            DialogResult rslt = MessageBox.Show(owner, text, caption);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, int timeoutMillis=0, params string[] buttonText) {
            Initialize(owner, caption, timeoutMillis, buttonText, MessageBoxIcon.None, buttons);
            DialogResult rslt = MessageBox.Show(owner, text, caption, buttons);
            AfterShow();
            return rslt;
        }

        /// <summary>
        /// The only overload that accepts custom controls. Its default button is Button1, both for
        /// the native box and in the MData, because Initialize's default value is used.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, 
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxCustomControls customControls = null, int timeoutMillis=0, params string[] buttonText) {
            Initialize(owner, caption, timeoutMillis, buttonText, icon, buttons, customControls);
            DialogResult rslt = MessageBox.Show(owner, text, caption, buttons, icon);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, 
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, int timeoutMillis=0, params string[] buttonText) {
            MData md = Initialize(owner, caption, timeoutMillis, buttonText, icon, buttons, defaultButton: ValidateDefaultButton(buttons, ref defaultButton));
            DialogResult rslt = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            if (md.MessageTimedOut)
                rslt = MapResult(rslt, buttons, defaultButton);
            AfterShow();
            return rslt;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, 
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, int timeoutMillis=0, params string[] buttonText) {
            MData md = Initialize(owner, caption, timeoutMillis, buttonText, icon, buttons, defaultButton: ValidateDefaultButton(buttons, ref defaultButton));
            DialogResult rslt = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
            if (md.MessageTimedOut)
                rslt = MapResult(rslt, buttons, defaultButton);
            AfterShow();
            return rslt;
        }

        /// <summary>
        /// Clamps a default-button index to one that exists for the button set, writing it back
        /// through ref and also returning it. For example, OK with Button2 becomes Button1, YesNo
        /// with Button3 becomes Button1, and YesNoCancel with Button3 is kept. Any value other than
        /// Button1 or Button2 goes through the switch, so only three-button sets keep it.
        /// </summary>
        private static MessageBoxDefaultButton ValidateDefaultButton(MessageBoxButtons buttons, ref MessageBoxDefaultButton defaultButton) {
            if (defaultButton == MessageBoxDefaultButton.Button1) {
                return defaultButton;
            } else if (defaultButton == MessageBoxDefaultButton.Button2) {
                if (buttons == MessageBoxButtons.OK)
                    return defaultButton = MessageBoxDefaultButton.Button1;
                else
                    return defaultButton;
            } else {
                switch (buttons) {
                    case MessageBoxButtons.AbortRetryIgnore:
                    case MessageBoxButtons.YesNoCancel:
                        return defaultButton;
                    default: // OK, OKCancel, YesNo and RetryCancel
                        return defaultButton = MessageBoxDefaultButton.Button1;
                }
            }
        }

        /// <summary>
        /// Returns the DialogResult of the button at position defaultButton in the given set; for
        /// example, RetryCancel with Button2 gives Cancel. A combination with no mapping returns r
        /// unchanged. The callers here have already clamped defaultButton with
        /// ValidateDefaultButton.
        /// </summary>
        private static DialogResult MapResult(DialogResult r, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton) {
            if (buttons == MessageBoxButtons.AbortRetryIgnore) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Abort;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Retry;
                else if (defaultButton == MessageBoxDefaultButton.Button3)
                    r = DialogResult.Ignore;
            } else if (buttons == MessageBoxButtons.OK) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.OK;
            } else if (buttons == MessageBoxButtons.OKCancel) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.OK;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Cancel;
            } else if (buttons == MessageBoxButtons.RetryCancel) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Retry;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Cancel;
            } else if (buttons == MessageBoxButtons.YesNo) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Yes;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.No;
            } else if (buttons == MessageBoxButtons.YesNoCancel) {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Yes;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.No;
                else if (defaultButton == MessageBoxDefaultButton.Button3)
                    r = DialogResult.Cancel;
            }
            return r;
        }



        /// <summary>
        /// Reads at most 256 characters, including the terminator, so longer texts come back
        /// truncated. Returns null when the window has no text or the call fails, since
        /// GetWindowText then returns 0.
        /// </summary>
        private static string GetWindowTitle(IntPtr hWnd) {
            StringBuilder sb = new StringBuilder(256);
            if (GetWindowText(hWnd, sb, sb.Capacity) > 0)
                return sb.ToString();
            return null;
        }

        /// <summary>
        /// A wrapper with a 20-character buffer, so longer class names are truncated. IsDialog and
        /// MessageBoxEnumProc call the native function directly with 10-character buffers, which
        /// fit the six-character names they compare against.
        /// </summary>
        private static string GetClassName(IntPtr hWnd) {
            StringBuilder sb = new StringBuilder(20);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// Reverses any changes made in Initialize().
        /// </summary>
        private static void AfterShow() {
        }

        /// <summary>
        /// Builds the per-call MData, optionally mutes the application, installs the hook and
        /// starts the search thread. It must run on the thread that then calls MessageBox.Show,
        /// because the hook only sees that thread's messages. The MData is returned so callers can
        /// read MessageTimedOut after the box closes.
        /// </summary>
        private static MData Initialize(IWin32Window owner, string caption, int timeoutMillis, string[] buttonText, MessageBoxIcon icon, MessageBoxButtons buttons, 
            MessageBoxCustomControls customControls = null, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1) {
            
            // Only these three icons trigger muting; boxes with any other icon never touch the
            // volume.
            bool disableBeeps = DisableBeeps && (icon == MessageBoxIcon.Asterisk || icon == MessageBoxIcon.Hand || icon == MessageBoxIcon.Exclamation);
            MData md = new MData(caption);
            md.Buttons = buttons;
            md.Activated = false;
            md.CustomControls = customControls;
            md.defaultButton = defaultButton;            
            
            if (customControls != null) {
                // LayoutDone is reset so that the second DoPlacement pass, which returns early
                // once LayoutDone is true, runs for this box even if the same controls object was
                // used before.
                customControls.LayoutDone = false;
            }

            if (disableBeeps) {
                try {
                    // A null mute state is treated as muted, so the volume is changed only when
                    // the application is known to be unmuted.
                    bool? b = VolumeMixer.GetApplicationMute(0);
                    bool muted = !b.HasValue || b.Value;
                    // _muteTime is set even when nothing gets muted. The unmute thread measures
                    // its 1.5 seconds from this moment.
                    md._muteTime = DateTime.UtcNow;

                    // this will also handle errors gracefully
                    if (!muted) {
                        VolumeMixer.SetApplicationMute(0, true);
                        // The unmute thread polls every 500 ms and unmutes once 1.5 s have passed
                        // since _muteTime, which happens on about the third poll. Exceptions are
                        // caught inside the thread, where an unhandled one would terminate the
                        // process.
                        Thread thread = new Thread(new ThreadStart(delegate {
                            try {
                                while (true) {
                                    Thread.Sleep(500);
                                    if ((DateTime.UtcNow - md._muteTime).TotalSeconds >= 1.5)
                                        break;
                                }
                                VolumeMixer.SetApplicationMute(0, false);
                            } catch {
                            }
                        }));
                        thread.Name = "MessageBox2.DisableBeeps";
                        // A background thread, so a pending unmute never keeps the process alive.
                        thread.IsBackground = true;
                        thread.Start();
                    }
                } catch {
                }
            }
            
            md.Owner = owner;
            md.TimeoutMillis = timeoutMillis;
            // The captions are cloned, so later changes to the caller's params array don't alter
            // them. Null becomes an empty array, which lets the rest of the code test
            // ButtonText.Length without a null check.
            md.ButtonText = buttonText == null ? new string[0] : (string[]) buttonText.Clone();
            md.MessageTimedOut = false;
            md.timerStarted = false;
            // The hook and the search thread's EnumThreadWindows call both use this id, so they
            // only consider windows of the thread that will call MessageBox.Show.
            md.threadId = GetCurrentThreadId();
            // A thread-local hook with no module handle. It is installed before MessageBox.Show so
            // that the dialog's WM_SIZE is seen, and md._hookProc is the delegate native code will
            // call.
            md._hHook = SetWindowsHookEx(WH_CALLWNDPROCRET, md._hookProc, IntPtr.Zero, md.threadId);

            // add this MData
            lock (dictHook) {
                // Added under the lock because Unhook can remove entries from the UI thread or
                // from the search thread.
                dictHook[md._hHook] = md;
            }

            // start a thread in case the hook fails
            MData.StartDoubleCheckThread(md);

            return md;
        }

        /// <summary>
        /// Collects the top-level windows of the given native thread. The anonymous delegate is
        /// only needed while the synchronous EnumThreadWindows call runs.
        /// </summary>
        private static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int threadId) {
            List<IntPtr> handles = new List<IntPtr>();
            EnumThreadWindows(threadId, delegate(IntPtr hWnd, IntPtr lParam) {
                handles.Add(hWnd);
                return true;
            }, IntPtr.Zero);
            return handles;
        }

        /// <summary>
        /// Takes a snapshot of every top-level window on the desktop, for the search thread's
        /// caption match.
        /// </summary>
        private static List<IntPtr> GetOpenWindows() {
            List<IntPtr> list = new List<IntPtr>();
            EnumWindows(delegate(IntPtr hWnd, int lParam) {
                list.Add(hWnd);
                return true;
            }, 0);
            return list;
        }

        /// <summary>
        /// Passes the result list to the static enumProc through a GCHandle in lParam, and frees
        /// the handle in finally even if the callback throws. Only descendants of class Button end
        /// up in the list, in the order EnumChildWindows reports them. ApplyCustomButtonText treats
        /// that order as the button positions.
        /// </summary>
        private static List<IntPtr> GetChildWindows(IntPtr parent) {
            List<IntPtr> result = new List<IntPtr>();
            GCHandle listHandle = GCHandle.Alloc(result);
            try {
                EnumChildWindows(parent, enumProc, GCHandle.ToIntPtr(listHandle));
            } finally {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return result;
        }

        /// <summary>
        /// The callback for GetChildWindows. It recovers the list from the GCHandle and adds the
        /// window if its class name is exactly Button, compared case-sensitively. Returning true
        /// continues the enumeration.
        /// </summary>
        private static bool MessageBoxEnumProc(IntPtr hWnd, IntPtr lParam) {
            StringBuilder sb = new StringBuilder(10);
            GetClassName(hWnd, sb, sb.Capacity);
            if (String.Compare(sb.ToString(), "Button") == 0) {
                GCHandle result = GCHandle.FromIntPtr(lParam);
                List<IntPtr> list = result.Target as List<IntPtr>;
                if (list == null)
                    throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
                list.Add(hWnd);
            }
            return true;
        }

        /// <summary>
        /// Centers the window on recParent in screen coordinates, then shifts it with Fit. For
        /// example, a parent at (100,100) sized 800x600 and a 400x200 box give (100+200, 100+200) =
        /// (300,300) before Fit. The size is kept and no repaint is requested.
        /// </summary>
        private static void CenterOn(IntPtr hChildWnd, Rectangle recParent) {
            RECT rChild = new RECT();
            bool success = GetWindowRect(hChildWnd, ref rChild);

            int width = rChild.Width;
            int height = rChild.Height;
            Point pt = new Point(recParent.X + (recParent.Width - width) / 2, recParent.Y + (recParent.Height - height) / 2);
            pt = Fit(pt, width, height);
            MoveWindow(hChildWnd, pt.X, pt.Y, width, height, false);
        }

        /// <summary>
        /// Adds the offset returned by ScreenUtils.FitOnScreen for a w by h rectangle at pt.
        /// </summary>
        private static Point Fit(Point pt, int w, int h) {
            Point delta = ScreenUtils.FitOnScreen(pt.X, pt.Y, w, h);
            pt.X += delta.X;
            pt.Y += delta.Y;
            return pt;
        }

        /// <summary>
        /// Lays custom controls into the dialog in two passes. The heightOnly pass, run before
        /// activation, grows the window, adds a backing strip and reparents the controls. The
        /// second pass, run after the button captions, computes each control's client position from
        /// its anchor elements and moves everything. Returns at once when there are no custom
        /// controls.
        /// </summary>
        private static void DoPlacement(MessageBoxCustomControls customControls, IntPtr hWnd, MessageBoxButtons buttons, bool heightOnly) {

            if (customControls == null || customControls.Count == 0)
                return;
            RECT r = new RECT();
            // r is the dialog's screen rectangle as read at the start of this call. The second
            // pass passes it on to LayoutCustomControls.
            GetWindowRect(hWnd, ref r);

            if (heightOnly) {
                int heightDelta = customControls.WindowHeightDelta;

                // first loop for heights only

                // ### don't remove this line ###
                // we need handles for the custom controls
                customControls.handles = new MessageBoxHandles(hWnd, buttons);

                // it's OK to do this after MessageBoxHandles() above because the MessageBoxHandles constructor does not depend on anything after this if() 
                if (heightDelta != 0) {
                    // The client rectangle is read before the resize, so rClient.Height is the old
                    // client height, which is where the backing strip's top goes.
                    RECT rClient = new RECT();
                    if (heightDelta > 0)
                        GetClientRect(hWnd, ref rClient);
                    // Changes the height by heightDelta (a negative delta shrinks the window),
                    // keeping the top-left corner and not repainting yet.
                    MoveWindow(hWnd, r.X, r.Y, r.Width, r.Height + heightDelta, false);
                    if (heightDelta > 0) {
                        // A backing strip in BaseBoardColor that covers the added height. It
                        // cannot take focus and lets clicks fall through. For example, an old
                        // client height of 150 and a delta of 60 put a 60-pixel strip at client y
                        // 150, as wide as the whole window.
                        DControl dc = new DControl();
                        dc.BackColor = customControls.BaseBoardColor;
                        SetParent(dc.Handle, hWnd);
                        MoveWindow(dc.Handle, 0, rClient.Height, r.Width, heightDelta, true);
                        customControls.BaseBoardControl = dc;
                    }
                }

                // Each custom control's native window becomes a child of the dialog, last control
                // first.
                for (int i = customControls.Count - 1; i >= 0; i--) {
                    Control ctrl = customControls[i].Item;
                    SetParent(ctrl.Handle, hWnd);
                }

            } else {

                // second loop for translation only
                MessageBoxHandles h = customControls.handles;
                // Skips the pass once layout is done, or while GetHandle returns zero for
                // LeftmostButton.
                if (customControls.LayoutDone || h.GetHandle(MBElement.LeftmostButton) == IntPtr.Zero)
                    return;

                // tells custom controls to recalculate any win32 object sizes that may have changed
                customControls.BeforeCustomControlLayout(h);

                // point values are stored in a parallel array, waiting until all the
                // displacements have been calculated, then the controls are moved into place

                Point[] points = new Point[customControls.Count];

                // Set to any control whose handle belongs to another thread. If one is found, the
                // whole layout is posted to that control's thread.
                Control cUpdate = null;

                // The client-area origin in screen coordinates. Anchor rectangles are in screen
                // coordinates and become client coordinates once it is subtracted.
                Point ptClientScreen = Point.Empty;
                ClientToScreen(hWnd, ref ptClientScreen);
                RECT rClientArea = new RECT();
                GetClientRect(hWnd, ref rClientArea);
                // A ClientArea anchor uses the client rectangle moved to its screen position.
                rClientArea.Location = ptClientScreen;
                for (int i = 0; i < points.Length; i++) {
                    MessageBoxCustomControl c = customControls[i];
                    RECT rVanchor = new RECT();
                    RECT rHanchor = new RECT();

                    MBElement vAnchor = c.VAnchor;
                    if (vAnchor == MBElement.ClientArea) {
                        rVanchor = rClientArea;
                    } else {
                        IntPtr hAnchor = h.GetHandle(vAnchor);
                        GetWindowRect(hAnchor, ref rVanchor);
                    }

                    // Reuses the vertical anchor's rectangle when both anchors are the same
                    // element.
                    if (c.HAnchor == vAnchor) {
                        rHanchor = rVanchor;
                    } else {
                        MBElement hAnchor = c.HAnchor;
                        if (hAnchor == MBElement.ClientArea) {
                            rHanchor = rClientArea;
                        } else {
                            IntPtr hAnchorHandle = h.GetHandle(hAnchor);
                            GetWindowRect(hAnchorHandle, ref rHanchor);
                        }
                    }
                   
                    int hDeltaElementPosition = 0;
                    int vDeltaElementPosition = 0;

                    hDeltaElementPosition = ptClientScreen.X;
                    vDeltaElementPosition = ptClientScreen.Y;

                    // Compensates for anchors that LayoutCustomControls will translate.
                    // Subtracting TranslateY from the delta adds it to y, so the control lines up
                    // with where the anchor will be after it moves. For example, MessageText
                    // bottom at screen y 250, client origin y 200, TranslateYMessageText 30, and
                    // Below with top margin 5 give y = 255 - (200 - 30) = 85. No horizontal
                    // compensation is applied.
                    if (vAnchor == MBElement.MessageText) {
                        vDeltaElementPosition -= customControls.TranslateYMessageText;
                    } else if (vAnchor == MBElement.Icon) {
                        vDeltaElementPosition -= customControls.TranslateYIcon;
                    } else if (IsButton(vAnchor)) {
                        vDeltaElementPosition -= customControls.TranslateYButtons;
                    }

                    Control ctrl = c.Item;                
                    Padding margin = ctrl.Margin;
                    Size size = ctrl.Size;
                    int x = 0;
                    int y = 0;

                    // Center ignores margins and Left adds the left margin. Any other HAlign
                    // aligns the control to the anchor's right edge minus the right margin.
                    if (c.HAlign == MBHAlign.Center)
                        x = rHanchor.Left + (rHanchor.Width - size.Width) / 2;
                    else if (c.HAlign == MBHAlign.Left)
                        x = margin.Left + rHanchor.Left;
                    else
                        x = rHanchor.Right - size.Width - margin.Right;

                    MBVPlacement vPlacement = c.VPlacement;
                    // Above and Below place the control outside the anchor; the Inline modes place
                    // it inside, against the top, against the bottom or centered. Any other value
                    // leaves y at 0 before the delta.
                    if (vPlacement == MBVPlacement.Above) {
                        y = rVanchor.Y - (size.Height + margin.Bottom);
                    } else if (vPlacement == MBVPlacement.Below) {
                        y = rVanchor.Bottom + margin.Top;
                    } else if (vPlacement == MBVPlacement.InlineTop) {
                        y = rVanchor.Y + margin.Top;
                    } else if (vPlacement == MBVPlacement.InlineBottom) {
                        y = rVanchor.Bottom - (size.Height + margin.Bottom);
                    } else if (vPlacement == MBVPlacement.InlineCenter) {
                        y = rVanchor.Y + (rVanchor.Height - size.Height) / 2;
                    }

                    x -= hDeltaElementPosition;
                    y -= vDeltaElementPosition;

                    if (ctrl.InvokeRequired)
                        cUpdate = ctrl;

                    // Positions are only stored here; nothing moves until every point has been
                    // computed.
                    points[i] = new Point(x, y);
                }

                // BeginInvoke posts the layout without waiting, so this pass can return before the
                // controls move. The points and the control collection travel as a single
                // object-array argument.
                if (cUpdate != null) {
                    // we have to invoke the LayoutCustomControls methods in the control's UI thread
                    cUpdate.BeginInvoke(new Action<object>(delegate(object o) {
                        object[] a = (object[]) o;
                        Point[] argPoints = (Point[]) a[0];
                        MessageBoxCustomControls argCustomControls = (MessageBoxCustomControls) a[1];
                        LayoutCustomControls(argCustomControls, argPoints, r);
                    }), new object[] { new object[] { points, customControls } });
                } else {
                    LayoutCustomControls(customControls, points, r);
                }
            }
        }

        /// <summary>
        /// Runs BeforeCustomControlLayout and then the TranslateInternal calls for buttons, message
        /// text and icon with their offsets. After that it moves each custom control to its
        /// precomputed point and refreshes it, and finally calls AfterCustomControlLayout and sets
        /// focus. The points were computed against the translated positions, so they are applied
        /// after TranslateInternal, and points[i] must belong to controls[i].
        /// </summary>
        private static void LayoutCustomControls(MessageBoxCustomControls controls, Point[] points, RECT r) {        

            controls.BeforeCustomControlLayout(controls.handles);

            controls.TranslateInternal(r, new MBElement[]{MBElement.Button1, MBElement.Button2, MBElement.Button3}, 
                controls.TranslateXButtons, controls.TranslateYButtons);
            controls.TranslateInternal(r, new MBElement[]{MBElement.MessageText}, controls.TranslateXMessageText, controls.TranslateYMessageText);
            controls.TranslateInternal(r, new MBElement[]{MBElement.Icon}, controls.TranslateXIcon, controls.TranslateYIcon);

            // move the controls into position
            for (int i = 0; i < points.Length; i++) {
                Point pt = points[i];
                Control ctrl = controls[i].Item;
                Size size = ctrl.Size;
                // Coordinates are in the dialog's client space, since the control is now its
                // child. The size is kept and a repaint is requested.
                MoveWindow(ctrl.Handle, pt.X, pt.Y, size.Width, size.Height, true);
                ctrl.Refresh();
            }

            controls.AfterCustomControlLayout(controls.handles);
            controls.SetFocusInternal();
        }

        /// <summary>
        /// True for the three fixed button slots and for the three position-based aliases.
        /// DoPlacement uses TranslateYButtons for all of them.
        /// </summary>
        private static bool IsButton(MBElement e) {
            return (e == MBElement.Button1 || e == MBElement.Button2 || e == MBElement.Button3 || 
                e == MBElement.CenterButton || e == MBElement.LeftmostButton || e == MBElement.RightmostButton);
        }

        /// <summary>
        /// A backing control that cannot take focus and is transparent to mouse hit testing.
        /// </summary>
        private class DControl : Control {
            const int WM_NCHITTEST = 0x0084;

            public DControl() {
                // The strip is not selectable and is out of the tab order, so keyboard focus skips
                // it.
                SetStyle(ControlStyles.Selectable, false);
                TabStop = false;
            }

            /// <summary>
            /// Answering WM_NCHITTEST with HTTRANSPARENT passes mouse input to a window beneath the
            /// strip in the same thread, so the strip never receives clicks.
            /// </summary>
            protected override void WndProc(ref Message m) {
                if (m.Msg == WM_NCHITTEST) {
                    // HTTRANSPARENT
                    m.Result = (IntPtr) (-1);
                } else {
                    base.WndProc(ref m);
                }
            }
        }

        /// <summary>
        /// State for one box, shared without locking by the hook procedure on the UI thread, the
        /// search thread and the timer callbacks. The flags doButtonText, timerStarted and
        /// Activated let repeated ApplyValues calls skip steps that are already done.
        /// </summary>
        private class MData {
            // private
            public IWin32Window Owner;
            /// <summary>
            /// The hook handle, which is also the key in dictHook. It is zero once unhooked.
            /// </summary>
            public IntPtr _hHook = IntPtr.Zero;
            public int threadId = 0;
            public string[] ButtonText = null;
            public int TimeoutMillis = 0;
            public bool timerStarted = false;
            public MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
            /// <summary>
            /// Set by ApplyCustomButtonText; the countdown relabels and finally clicks this button.
            /// </summary>
            public IntPtr _hDefaultButton = IntPtr.Zero;
            public IntPtr _hwndDialog = IntPtr.Zero;
            /// <summary>
            /// The default button's text without the countdown suffix.
            /// </summary>
            public string defaultButtonText = null;
            /// <summary>
            /// Whole seconds shown in the countdown, rounded up from TimeoutMillis.
            /// </summary>
            public int secondsRemaining = 0;
            /// <summary>
            /// True until the captions have been applied once.
            /// </summary>
            public bool doButtonText = true;
            public DateTime _muteTime = DateTime.MinValue;

            // public.. but mainly private
            public MessageBoxCenterOn OwnerNotNullCenterOn = MessageBoxCenterOn.ParentWindow;
            public MessageBoxCenterOn OwnerNullCenterOn = MessageBoxCenterOn.ScreenFromCursor;
            public bool Activated = false;
            public bool MessageTimedOut = false;
            public MessageBoxCustomControls CustomControls = null;
            public MessageBoxButtons Buttons = MessageBoxButtons.OK;
            /// <summary>
            /// Holds the delegate given to SetWindowsHookEx, so it lives as long as this MData.
            /// </summary>
            public HookProc _hookProc = null;
            /// <summary>
            /// When set and on another thread, the countdown's native calls and disposal go through
            /// this control's thread.
            /// </summary>
            public Control control = null;
            public string Caption = null;

            public bool HasCustomControls {
                get { return CustomControls != null && CustomControls.Count > 0; }
            }

            /// <summary>
            /// Binds the hook delegate to this instance, so each box's hook procedure works on its
            /// own MData.
            /// </summary>
            public MData(string caption) {
                Caption = caption;
                _hookProc = new HookProc(MessageBoxHookProc);
            }

            /// <summary>
            /// This is the hook that caches the dialog window's HWND and manages activation.
            /// </summary>
            private IntPtr MessageBoxHookProc(int nCode, IntPtr wParam, IntPtr lParam) {
                MData md = this;
                        
                // Captured before Unhook clears _hHook, so the final CallNextHookEx still gets the
                // hook handle.
                IntPtr hhook = md._hHook;

                // skip doing things if less than 0, this means skip my processing
                if (nCode < 0)
                    return CallNextHookEx(hhook, nCode, wParam, lParam);

                // For WH_CALLWNDPROCRET, lParam points to a CWPRETSTRUCT describing the message
                // just processed.
                CWPRETSTRUCT msg = (CWPRETSTRUCT) Marshal.PtrToStructure(lParam, typeof(CWPRETSTRUCT));

                // WM_SIZE sent to a window of the dialog class
                bool dialog = msg.message == 5 && IsDialog(msg.hwnd);

                if (dialog) {
                    try {
                        // ApplyValues with zero sleeps makes a single pass. Anything not ready yet
                        // is left to the search thread, if one was started.
                        md._hwndDialog = msg.hwnd;                        
                        ApplyValues(md, 0, 0);
                    } finally {
                        // the hook is no longer needed because we have the window handle
                        md.Unhook();
                    }
                }

                return CallNextHookEx(hhook, nCode, wParam, lParam);                
            }

            /// <summary>
            /// A window counts as a dialog when its class name is #32770, the standard dialog
            /// class. A destroyed handle yields an empty name and so false.
            /// </summary>
            private static bool IsDialog(IntPtr hwnd) {
                StringBuilder sb = new StringBuilder(10);
                GetClassName(hwnd, sb, sb.Capacity);
                return String.Compare(sb.ToString(), "#32770") == 0;
            }

            /// <summary>
            /// Starts a low priority background thread that finds the dialog window in case the hook
            /// doesn't, first by enumerating the windows of the calling thread, then by enumerating
            /// all the open windows and looking for a dialog with a matching caption.
            /// </summary>
            public static void StartDoubleCheckThread(MData md) {
                // The search thread starts only when captions, a timeout or custom controls were
                // requested. Otherwise only the hook handles the box.
                if (md.ButtonText.Length > 0 || md.TimeoutMillis > 0 || md.HasCustomControls) {
                    Thread thread = new Thread(new ParameterizedThreadStart(DoubleCheckThread));
                    thread.Name = "MessageBox2.StartDoubleCheckThread";
                    // Lowest priority and background, so it yields to the UI thread and never
                    // keeps the process alive.
                    thread.Priority = ThreadPriority.Lowest;
                    thread.IsBackground = true;
                    thread.Start(md);
                }
            }

            /// <summary>
            /// This thread finds the dialog window if the hook fails.
            /// </summary>
            private static void DoubleCheckThread(object o) {
                MData md = (MData) o;
                IntPtr hwnd = md._hwndDialog;

                // wait to give the real activation hook a chance to happen
                Thread.Sleep(100);

                int i = 0;
                if (hwnd == IntPtr.Zero) {
                    bool found = false;

                    // Records each handle already checked in any pass, so each pass only tests
                    // windows that are new since the earlier passes.
                    Hashtable existing = new Hashtable();
                    // make up to 20 passes
                    for (; i < 20; i++) {
                        // First check: the windows of the thread that called MessageBox.Show.
                        IEnumerable<IntPtr> handles = EnumerateProcessWindowHandles(md.threadId);
                        foreach (IntPtr hWnd in handles) {
                            if (existing.ContainsKey(hWnd))
                                continue;

                            existing[hWnd] = hWnd;

                            // check to see if the current window of the thread is a dialog, if so, get it and break out to apply button text
                            if (IsDialog(hWnd)) {
                                hwnd = hWnd;
                                found = true;
                                break;
                            }
                        }

                        // second check, definitely the most hinky: enum all open windows,
                        if (!found) {
                            // Second check: all top-level windows. A dialog only counts when its
                            // title equals md.Caption and exactly one such new dialog turns up in
                            // the pass, so several boxes sharing a caption are not confused.
                            List<IntPtr> allOpen = GetOpenWindows();
                            List<IntPtr> matchCaption = new List<IntPtr>();
                            foreach (IntPtr hWnd in allOpen) {
                                if (existing.ContainsKey(hWnd))
                                    continue;
                                existing[hWnd] = hWnd;

                                if (IsDialog(hWnd)) {
                                    string caption = GetWindowTitle(hWnd);
                                    if (String.Compare(caption, md.Caption) == 0)
                                        matchCaption.Add(hWnd);
                                }
                            }

                            if (matchCaption.Count == 1) {
                                hwnd = matchCaption[0];
                                found = true;
                            }                            
                        }
                        
                        // if we found it do not attempt to find it again
                        if (found) {
                            break;
                        }
                                     
                        // Up to 20 passes with 30 ms pauses, roughly 0.6 s plus enumeration time
                        // after the first 100 ms wait.
                        Thread.Sleep(30);
                        // no match found, just keep enumerating
                    }
                }

                if (hwnd != IntPtr.Zero) {
                    md._hwndDialog = hwnd;
                    // Up to 50 more attempts 10 ms apart, giving the dialog about half a second to
                    // have its buttons.
                    ApplyValues(md, 50, 10);
                } else {
                    // we tried pretty hard.  oh well.
                }
                // Dispose runs whether or not the dialog was found, removing the hook if it is
                // still installed.
                md.Dispose();
            }

            /// <summary>
            /// Applies button text, and timeout text, and makes the window active.
            /// </summary>
            private static void ApplyValues(MData md, int numSleeps, int sleepMillis = 100) {
                // The first placement pass runs once per box: Activated is set once it has run.
                if (!md.Activated)
                    DoPlacement(md.CustomControls, md._hwndDialog, md.Buttons, true);
                // numSleeps 0 gives a single pass and numSleeps 50 gives up to 51, with a sleep
                // before every pass after the first. Captions come before StartCountdownTimer
                // because the timer needs the default button handle found there.
                for (int i = 0; i <= numSleeps; i++) {
                    if (i > 0 && sleepMillis > 0)
                        Thread.Sleep(sleepMillis);                    
                    ApplyCustomButtonText(md);
                    StartCountdownTimer(md);

                    // Captions and custom controls are done when none were requested or when they
                    // have already been applied; the timer is done when no timeout was given or it
                    // has started.
                    bool textOk = md.ButtonText.Length == 0 && md.TimeoutMillis <= 0 && !md.HasCustomControls || !md.doButtonText;
                    bool timerOk = md.TimeoutMillis <= 0 || md.timerStarted;
                    if (textOk && timerOk)
                        break;
                }
                // Activation happens after the loop even when captions or the timer could not be
                // applied.
                ActivateDialogWindow(md);
            }

            /// <summary>
            /// Returns without marking anything done while the dialog has no Button children yet,
            /// so a later pass can retry. Once buttons exist it runs once per box: it picks the
            /// default button by position (Button1 is index 0, Button2 is 1, anything else 2),
            /// computes the seconds, writes captions and runs the second DoPlacement pass.
            /// </summary>
            public static void ApplyCustomButtonText(MData md) {
                string[] buttonText = md.ButtonText;
                if (md.doButtonText && (buttonText.Length > 0 || md.TimeoutMillis > 0 || md.HasCustomControls)) {
                    List<IntPtr> list = GetChildWindows(md._hwndDialog);
                    if (list.Count == 0)
                        return;
                    md.doButtonText = false;

                    int i = md.defaultButton == MessageBoxDefaultButton.Button1 ? 0 :
                        md.defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 2;

                    md._hDefaultButton = list[i];
                    // Rounded up: 2500 ms gives 3, 1000 ms gives 1 and 0 gives 0.
                    md.secondsRemaining = (int) Math.Ceiling((decimal) md.TimeoutMillis / (decimal) 1000);

                    if (buttonText.Length > 0) {
                        for (i = 0; i < list.Count; i++) {
                            // Captions are matched to buttons by position; a button without a
                            // caption keeps its own text.
                            string text = i < buttonText.Length ? buttonText[i] : GetWindowTitle(list[i]);

                            // The default button shows its caption plus the remaining seconds,
                            // such as "OK 5s", and the bare caption is kept for later ticks.
                            if (md.TimeoutMillis > 0 && list[i] == md._hDefaultButton) {
                                md.defaultButtonText = text;
                                text = text + " " + md.secondsRemaining + "s";
                            }

                            SetWindowText(list[i], text);
                            // The dialog is repainted, including its frame, after each caption
                            // change.
                            RedrawWindow(md._hwndDialog, IntPtr.Zero, IntPtr.Zero, REDRAW_FLAGS);
                        }
                    } else if (md.TimeoutMillis > 0) {
                        // With no custom captions, the default button's own text is read once and
                        // cached, then given the seconds suffix.
                        string originalText = md.defaultButtonText;
                        if (originalText == null) {
                            originalText = GetWindowTitle(md._hDefaultButton);
                            md.defaultButtonText = originalText;
                        }
                        SetWindowText(md._hDefaultButton, originalText + " " + md.secondsRemaining + "s");
                        RedrawWindow(md._hwndDialog, IntPtr.Zero, IntPtr.Zero, REDRAW_FLAGS);
                    }

                    MessageBoxCustomControls controls = md.CustomControls;
                    MessageBoxButtons btns = md.Buttons;
                    // The second placement pass runs here, after the captions, and only in the
                    // single run where buttons were found.
                    DoPlacement(controls, md._hwndDialog, btns, false);
                }
            }

            /// <summary>
            /// Starts a one-second, repeating System.Timers.Timer whose Elapsed handler runs on a
            /// thread-pool thread. Does nothing if the timer has already started, if there is no
            /// timeout or if the default button is not known yet.
            /// </summary>
            private static void StartCountdownTimer(MData md) {
                IntPtr hwnd = md._hwndDialog;

                if (md.timerStarted || md.TimeoutMillis <= 0 || md._hDefaultButton == IntPtr.Zero)
                    return;

                md.timerStarted = true;
                System.Timers.Timer timer = new System.Timers.Timer(1000);                
                timer.AutoReset = true;
                // The start time for the close decision. The ticks only drive the display; closing
                // depends on the measured elapsed time.
                DateTime utcNow = DateTime.UtcNow;

                timer.Elapsed += new ElapsedEventHandler(delegate(object s, ElapsedEventArgs e) {
                    Control c = md.control;
                    // A box that the user closed before the timeout stops its countdown.
                    if (!IsDialog(hwnd)) {
                        timer.Dispose();
                        return;
                    }
                    // Closes only once the measured elapsed time strictly exceeds TimeoutMillis.
                    // With 3000 ms the label shows 3s, 2s and 1s, and the box closes on the first
                    // tick measured past 3000 ms, so 0s may show first.
                    if ((DateTime.UtcNow - utcNow).TotalMilliseconds > md.TimeoutMillis) {
                        // time is up, click the default button and close the dialog.
                        // sending a mouse down / mouse up / WM_CLOSE is a more sure way to close the dialog
                        uint WM_LBUTTONUP = 0x0202;
                        uint WM_LBUTTONDOWN = 0x0201;
                        int MK_LBUTTON = 0x0001;
                        uint WM_CLOSE = 0x0010;

                        // Set before the close, so that after MessageBox.Show returns, the Show
                        // overloads with a default button map the result.
                        md.MessageTimedOut = true;
                        // Disposing the timer stops further ticks.
                        timer.Dispose();

                        if (c != null && c.InvokeRequired) {
                            c.BeginInvoke(new Action(delegate {
                                SendMessage(md._hDefaultButton, WM_LBUTTONDOWN, (IntPtr) MK_LBUTTON, IntPtr.Zero);
                                SendMessage(md._hDefaultButton, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
                                SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                            }));
                        } else {
                            // SendMessage to a window of another thread is handled by that
                            // window's thread, and the call blocks until it is handled.
                            SendMessage(md._hDefaultButton, WM_LBUTTONDOWN, (IntPtr) MK_LBUTTON, IntPtr.Zero);
                            SendMessage(md._hDefaultButton, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        }
                    } else {
                        // Decremented on the timer thread. The label is rebuilt from
                        // defaultButtonText, so suffixes never pile up.
                        md.secondsRemaining--;
                        if (c != null && c.InvokeRequired) {
                            c.BeginInvoke(new Action(delegate {
                                SetWindowText(md._hDefaultButton, md.defaultButtonText + " " + md.secondsRemaining.ToString("n0") + "s");
                                RedrawWindow(md._hwndDialog, IntPtr.Zero, IntPtr.Zero, REDRAW_FLAGS);
                            }));
                        } else {
                            SetWindowText(md._hDefaultButton, md.defaultButtonText + " " + md.secondsRemaining.ToString("n0") + "s");
                            RedrawWindow(md._hwndDialog, IntPtr.Zero, IntPtr.Zero, REDRAW_FLAGS);
                        }
                    }
                });
                timer.Enabled = true;
            }

            /// <summary>
            /// Runs once per box: it positions the dialog with MoveWindow(MData), then brings it to
            /// the foreground.
            /// </summary>
            public static void ActivateDialogWindow(MData md) {
                if (md.Activated)
                    return;
                md.Activated = true;
                MoveWindow(md);
                SetForegroundWindow(md._hwndDialog);
            }

            /// <summary>
            /// Zeroing _hHook makes later calls do nothing. The dictHook entry is removed under the
            /// same lock used when it was added.
            /// </summary>
            public void Unhook() {
                if (_hHook != IntPtr.Zero) {
                    lock (dictHook) {
                        dictHook.Remove(_hHook);
                    }
                    UnhookWindowsHookEx(_hHook);
                    _hHook = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Called by the search thread when it finishes. It releases the hook, the owner
            /// reference and any control, disposing the control on its own thread when required.
            /// </summary>
            public void Dispose() {

                Unhook();

                Owner = null;

                if (control != null) {
                    if (control.InvokeRequired) {
                        control.BeginInvoke(new Action(() => {
                            control.Dispose();
                        }));
                    } else
                        control.Dispose();
                    control = null;
                }
            }

            /// <summary>
            /// Picks OwnerNotNullCenterOn or OwnerNullCenterOn depending on whether the owner has a
            /// handle, then moves the dialog without resizing it. PrimaryScreen leaves the box
            /// where Windows placed it, and ParentWindow does nothing without an owner handle.
            /// </summary>
            private static void MoveWindow(MData md) {
                IntPtr hChildWnd = md._hwndDialog;
                IWin32Window owner = md.Owner;
                IntPtr hParentWnd = owner == null ? IntPtr.Zero : owner.Handle;
                MessageBoxCenterOn centerSetting = hParentWnd == IntPtr.Zero ? md.OwnerNullCenterOn : md.OwnerNotNullCenterOn;

                // One branch centers the box on the pointer. The other keeps it horizontally
                // centered on the pointer, with the pointer half a caption-bar height below the
                // box's top edge.
                if (centerSetting == MessageBoxCenterOn.Cursor || centerSetting == MessageBoxCenterOn.CursorCaption) {
                    RECT rChild = new RECT();
                    GetWindowRect(hChildWnd, ref rChild);
                    Point pt = Cursor.Position;
                    if (md.OwnerNullCenterOn == MessageBoxCenterOn.Cursor) {
                        pt.X -= rChild.Width / 2;
                        pt.Y -= rChild.Height / 2;
                    } else {
                        pt.X -= rChild.Width / 2;
                        pt.Y -= SystemInformation.CaptionHeight / 2;
                    }
                    pt = Fit(pt, rChild.Width, rChild.Height);
                    MessageBox2.MoveWindow(hChildWnd, pt.X, pt.Y, rChild.Width, rChild.Height, false);

                } else if (centerSetting == MessageBoxCenterOn.PrimaryScreen) {
                    // already centered

                } else if (centerSetting == MessageBoxCenterOn.ScreenFromCursor) {
                    Point pt = Cursor.Position;
                    // Centers on the working area of the screen under the pointer, which excludes
                    // taskbars.
                    Screen scr = Screen.FromPoint(pt);
                    if (scr != null) {
                        CenterOn(hChildWnd, scr.WorkingArea);
                    }

                } else if (centerSetting == MessageBoxCenterOn.ParentWindow) {
                    if (hParentWnd != IntPtr.Zero) {
                        RECT rParent = new RECT();
                        GetWindowRect(hParentWnd, ref rParent);
                        CenterOn(hChildWnd, (Rectangle) rParent);
                    }
                }
            }
        }
    }
}
