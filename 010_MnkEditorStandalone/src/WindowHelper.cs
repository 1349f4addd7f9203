/*
 * Sets a window title through Windows user32 calls; it targets whichever window is in the
 * foreground at call time, not necessarily this application's.
 */
using System;
using System.Runtime.InteropServices;

namespace MnkEditorStandalone
{
    public static class WindowHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SetWindowText(IntPtr hwnd, string lpString);
        
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        
        
        
        public static void SetTitle(string title)
        {
            SetWindowText(GetForegroundWindow(), title);
        }
    }
}
