// Stand-in for the maker's helper library (PentaVPN.Helper), which is not in the repo.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PentaVPN.Helper
{
    public static class ScaleParseHelper
    {
        /// <summary>
        /// The cursor's position converted from pixels to WPF units (pixels * 96 / the screen's DPI).
        /// </summary>
        public static void getMouseCursorPosition(out Point point)
        {
            Point pixels = Cursor.Position;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                point = new Point((int)(pixels.X * 96 / screen.DpiX), (int)(pixels.Y * 96 / screen.DpiY));
            }
        }
    }
}
