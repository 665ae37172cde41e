using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quarelix.Core.UI
{
    /// <summary>Gives the window handles of the elements of a message box</summary>
    public class MessageBoxHandles
    {
        // --- constructors ---

        public MessageBoxHandles(IntPtr messageBoxHWnd, MessageBoxButtons buttons)
        {
            MessageBoxHWnd = messageBoxHWnd;
            Buttons = buttons;
        }

        // --- Win32 functions ---
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        // --- properties --- 

        public IntPtr MessageBoxHWnd { get; private set; }

        public MessageBoxButtons Buttons { get; private set; }

        /// <summary>
        /// Maps an element to its dialog item ID and asks the message box for that child window; a
        /// zero handle comes back when the box has no such item.
        /// </summary>
        public IntPtr GetHandle(MBElement e)
        {
            int idDlgItem = 0;
            if (e == MBElement.MessageText)
            {
                // 0xffff is the dialog item ID of the static text control in a standard message
                // box.
                idDlgItem = 0xffff;
            }
            else if (e == MBElement.Icon)
            {
                // 0x14 is the dialog item ID this code uses for the icon control.
                idDlgItem = 0x14;
            }
            else if (e == MBElement.Button1 || e == MBElement.Button2 || e == MBElement.Button3 ||
                e == MBElement.CenterButton || e == MBElement.LeftmostButton || e == MBElement.RightmostButton)
            {
                // IDASKHELP IDCANCEL IDCLOSE IDCONTINUE IDHELP IDIGNORE IDNO IDNOTOALL
                // IDOK IDRETRY IDSEQUOALL IDTRYAGAIN IDYES

                DialogResult item = DialogResult.Cancel;

                // Button IDs equal the DialogResult values, so the element is first mapped to the
                // result its button returns, then cast to an ID.
                if (Buttons == MessageBoxButtons.AbortRetryIgnore)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton) // abort
                        item = DialogResult.Abort;
                    else if (e == MBElement.Button2 || e == MBElement.CenterButton) // retry
                        item = DialogResult.Retry;
                    else // ignore
                        item = DialogResult.Ignore;
                }
                else if (Buttons == MessageBoxButtons.OK)
                {
                    // no action needed
                }
                else if (Buttons == MessageBoxButtons.OKCancel)
                {
                    // Any other button element stays on Cancel, so Button2, CenterButton and
                    // RightmostButton all resolve to the Cancel button here.
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton) // ok
                        item = DialogResult.OK;
                    // got to leave cancel as is, else use can't click x to cancel
                }
                else if (Buttons == MessageBoxButtons.RetryCancel)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton) // retry
                        item = DialogResult.Retry;
                    // got to leave cancel as is, else use can't click x to cancel
                }
                else if (Buttons == MessageBoxButtons.YesNo)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton) // yes
                        item = DialogResult.Yes;
                    else // no
                        item = DialogResult.No;
                }
                else if (Buttons == MessageBoxButtons.YesNoCancel)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton) // yes
                        item = DialogResult.Yes;
                    else if (e == MBElement.Button2 || e == MBElement.CenterButton) // no
                        item = DialogResult.No;
                    // leave cancel as it is, else user can't click x to cancel
                }

                // With MessageBoxButtons.OK the item stays Cancel, so the lookup asks for the
                // Cancel ID rather than the OK ID.
                idDlgItem = (int)item;
            }

            // GetDlgItem returns a zero handle when the box has no item with this ID, which
            // callers treat as "no such element".
            return GetDlgItem(MessageBoxHWnd, idDlgItem);
        }
    }
}
