/*
 * Reports whether the foreground window covers the whole screen it is on. It asks user32 for the
 * foreground window and its rectangle, then compares that rectangle with the bounds of that
 * window's monitor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CleanMyPC.CommonHelpers
{
    /// <summary>
    /// Tells whether the program in front fills its whole screen, as a game or a video does.
    /// </summary>
    public static class FullScreenDetector
    {
        public static bool FullScreenAppExists
        {
            get
            {
                IntPtr window = GetForegroundWindow();
                // Having no foreground window counts as not full screen, and so do the desktop and
                // shell windows, which are ruled out before any size test.
                if (window == IntPtr.Zero || window == GetDesktopWindow() || window == GetShellWindow())
                {
                    return false;
                }

                RECT rect;
                if (!GetWindowRect(window, out rect))
                {
                    return false;
                }

                // Screen.FromHandle picks the monitor that holds most of the window, so the test
                // is made per monitor.
                var screen = Screen.FromHandle(window).Bounds;
                // Each edge only has to reach or pass the screen's edge, so a window larger than
                // the screen also returns true.
                return rect.Left <= screen.Left && rect.Top <= screen.Top &&
                       rect.Right >= screen.Right && rect.Bottom >= screen.Bottom;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr window, out RECT rect);
    }
}
