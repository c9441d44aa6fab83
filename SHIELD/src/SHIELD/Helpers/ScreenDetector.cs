using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SHIELD.Helpers
{
    /// <summary>
    /// The monitors attached to this machine: how many, and how large.
    /// </summary>
    public static class ScreenDetector
    {
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        public static int GetDesktopMonitorsCount()
        {
            return Screen.AllScreens.Length;
        }

        /// <summary>
        /// Each monitor's width and height in millimetres, as its display reports them.
        /// </summary>
        public static List<PointF> GetDesktopMonitorsPhysicalSize()
        {
            List<PointF> sizes = new List<PointF>();
            foreach (Screen screen in Screen.AllScreens)
            {
                IntPtr dc = CreateDC(screen.DeviceName, null, null, IntPtr.Zero);
                sizes.Add(new PointF(GetDeviceCaps(dc, HORZSIZE), GetDeviceCaps(dc, VERTSIZE)));
                DeleteDC(dc);
            }
            return sizes;
        }

        /// <summary>
        /// The diagonal in inches of a width and height in millimetres.
        /// </summary>
        public static double GetMonitorSizeInMMToInches(PointF size)
        {
            return Math.Sqrt(size.X * size.X + size.Y * size.Y) / 25.4;
        }
    }
}
