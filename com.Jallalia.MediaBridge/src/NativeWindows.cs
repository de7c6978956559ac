using System;
using System.Runtime.InteropServices;

namespace com.Jallalia.MediaBridge
{
    /// <summary>
    /// The desktop window calls the plug-ins use to find, hide and close a player's window.
    /// </summary>
    public static class NativeWindows
    {
        public const int WM_CLOSE = 0x0010;

        [DllImport("user32")]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);
    }
}
