using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quarelix.Core.UI
{
    /// <summary>
    /// Win32 window helpers.
    /// </summary>
    public static class HandleUtils
    {
        #region "Hacks"
        /// <summary>
        /// Callback function that can be used when enumerating windows.
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/enumchildwindows.asp
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="lParam">Caller-defined variable</param>
        /// <returns>Return true to continue enumeration, false to discontinue</returns>
        delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Enumerates the child windows of a specified parent window. 
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/enumchildwindows.asp
        /// </summary>
        /// <param name="hWndParent">Handle to the parent window. If NULL, will asplode.</param>
        /// <param name="lpEnumFunc">Pointer to an application-defined callback function</param>
        /// <param name="lParam">Pointer to application-defined value to be passed to the callback function</param>
        /// <returns>If the function succeeds, the return value is true.
        /// If the function fails, the return value is false. To get extended error information, call GetLastError.</returns>
        [DllImport("user32.dll", EntryPoint="EnumChildWindows")]
        static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);
        #endregion

        /// <summary>
        /// Returns handles from EnumChildWindows, which visits all descendants, not only direct
        /// children. The API's return value is ignored, so a failure gives an empty list.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            // The handle lets the managed list travel through native code as an IntPtr and keeps
            // it reachable. It is freed in finally even if enumeration throws.
            GCHandle listHandle = GCHandle.Alloc(result);
            try
            {
                EnumChildWindows(parent, enumProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return result;
        }

        private static bool CallChildEnumProc(IntPtr hWnd, IntPtr lParam)
        {
            // lParam must be a GCHandle to a List<IntPtr>; anything else throws.
            GCHandle gch = GCHandle.FromIntPtr(lParam);
            List<IntPtr> list = gch.Target as List<IntPtr>;
            if (list == null)
            {
                throw new System.InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
            }
            list.Add(hWnd);
            // True continues enumeration, so every window is collected.
            return true;
        }
        
        /// <summary>
        /// Held in a static field so the delegate is not collected while native code calls it.
        /// </summary>
        private static EnumChildProc enumProc= new EnumChildProc(CallChildEnumProc);
    }
}
