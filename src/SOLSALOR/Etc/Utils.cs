/*
 * Wraps two user32 calls, one showing a message box and one bringing a window to the front, both
 * aimed at the handle stored in SmartHMIWindowHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLSALOR.Etc
{
    public static class Utils
    {
        /// <summary>
        /// Stays zero until a caller sets it. While it is zero, message boxes have no owner window
        /// and SetFocusToSmartHMI does nothing.
        /// </summary>
        public static IntPtr SmartHMIWindowHandle = IntPtr.Zero;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern bool MessageBox(IntPtr hWnd, string text, string caption, uint type);

        public static void ShowMessageBox(string text)
        {
            MessageBox(SmartHMIWindowHandle, text, Common.Constants.GUI_TITLE, 0x30);
        }

        public static void SetFocusToSmartHMI()
        {
            if (SmartHMIWindowHandle != IntPtr.Zero)
            {
                SetForegroundWindow(SmartHMIWindowHandle);
            }
        }
    }
}
