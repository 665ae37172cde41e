using System;
using System.Reflection;
using System.Windows.Forms;

namespace Quarelix.Core.Tests
{
    /// <summary>Raises a control's own protected On... handlers, as WinForms does for real input.</summary>
    static class Events
    {
        public static void Raise(Control control, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }
    }
}
