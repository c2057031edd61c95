using System;
using System.Drawing;

namespace Sandra.Infrastructure
{
    /// <summary>
    /// Dots per inch of the screen, across and down.
    /// </summary>
    public struct Dpi
    {
        public double Horizontal;
        public double Vertical;
    }

    public static class ScreenParametersHelper
    {
        /// <summary>
        /// The screen's DPI: 96 at 100 % scaling.
        /// </summary>
        public static Dpi GetCurrentDpi()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Dpi { Horizontal = graphics.DpiX, Vertical = graphics.DpiY };
            }
        }
    }
}
