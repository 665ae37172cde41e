using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quarelix.Core.Win32;

namespace Quarelix.Core.UI
{
    /// <summary>
    /// The Win32 COMBOBOXINFO structure: the parts of a combo box and their windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COMBOBOXINFO
    {
        public int cbSize;
        public RECT rcItem;
        public RECT rcButton;
        public int stateButton;
        public IntPtr hwndCombo;
        public IntPtr hwndEdit;
        public IntPtr hwndList;

        [DllImport("user32.dll")]
        static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref COMBOBOXINFO info);

        public static COMBOBOXINFO GetInfo(ComboBox comboBox)
        {
            COMBOBOXINFO info = new COMBOBOXINFO();
            info.cbSize = Marshal.SizeOf(info);
            GetComboBoxInfo(comboBox.Handle, ref info);
            return info;
        }
    }

    /// <summary>
    /// wParam values of the EM_SETMARGINS message.
    /// </summary>
    public static class EM_SETMARGINS
    {
        public const int EC_RIGHTMARGIN = 2;
    }
}
