/*
 * Schedules a one-shot close of a top-level window found by its caption. A WinForms timer waits
 * CloseWindowTime milliseconds, then looks the window up through user32 FindWindow. If a window is
 * found, it posts WM_CLOSE to it, and the timer always stops itself after that first tick.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENDENO.DataActivity
{
    public class MsgBoxHelper
    {
        /// <summary>
        /// Shared by every caller, and read when each timer is created, so a change affects only
        /// later calls.
        /// </summary>
        public static int CloseWindowTime = 5000;

        private const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void IntelligentClose(String boxCaption)
        {
            // A WinForms timer ticks through the calling thread's message loop, so call this on a
            // UI thread.
            System.Windows.Forms.Timer intelliTimer = new System.Windows.Forms.Timer();
            intelliTimer.Interval = MsgBoxHelper.CloseWindowTime;
            intelliTimer.Tick += new EventHandler((object sender, EventArgs args) =>
            {
                // The lookup happens at tick time and matches the exact window title with any
                // class name.
                IntPtr iptrCap = FindWindow(null, boxCaption);
                if (iptrCap != IntPtr.Zero)
                {
                    PostMessage(iptrCap, MsgBoxHelper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                (sender as System.Windows.Forms.Timer).Stop();
            });
            intelliTimer.Start();
        }
    }
}
