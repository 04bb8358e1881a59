namespace pelretix.Libs.WinApi
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declarations of gdi32.dll functions.
    /// </summary>
    public static class Gdi32
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }

    /// <summary>
    /// Declarations of user32.dll functions.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Flags of keybd_event's dwFlags.
        /// </summary>
        [Flags]
        public enum KEYEVENTF : uint
        {
            EXTENDEDKEY = 0x1,
            KEYUP = 0x2,
        }

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
