using System.Runtime.InteropServices;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Reads and moves the mouse cursor in screen pixels.
    /// </summary>
    public static class MouseHelper
    {
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Gets or sets the cursor position on the screen.
        /// </summary>
        public static Win32Point CursorPos
        {
            get
            {
                Win32Point pt = new Win32Point();
                GetCursorPos(ref pt);
                return pt;
            }
            set
            {
                SetCursorPos(value.X, value.Y);
            }
        }

        /// <summary>
        /// Gets the width of the primary screen in pixels.
        /// </summary>
        public static int ScreenWidth
        {
            get { return GetSystemMetrics(SM_CXSCREEN); }
        }

        /// <summary>
        /// Gets the height of the primary screen in pixels.
        /// </summary>
        public static int ScreenHeight
        {
            get { return GetSystemMetrics(SM_CYSCREEN); }
        }
    }
}
