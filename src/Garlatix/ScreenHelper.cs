using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Garlatix
{
    /// <summary>
    /// The screen a window is on: its working area in device pixels and the window's DPI scale.
    /// </summary>
    public static class ScreenHelper
    {
        public class ScreenInfo
        {
            private readonly Visual _visual;

            internal ScreenInfo(System.Windows.Forms.Screen screen, Visual visual)
            {
                WorkingArea = screen.WorkingArea;
                _visual = visual;
            }

            /// <summary>
            /// Working area in device pixels.
            /// </summary>
            public System.Drawing.Rectangle WorkingArea { get; private set; }

            /// <summary>
            /// Device pixels per WPF unit, e.g. (1.5, 1.5) at 144 dpi.
            /// </summary>
            public Point GetDpi()
            {
                DpiScale dpi = VisualTreeHelper.GetDpi(_visual);
                return new Point(dpi.DpiScaleX, dpi.DpiScaleY);
            }
        }

        /// <summary>
        /// A window that has no handle yet is taken to be on the primary screen.
        /// </summary>
        public static ScreenInfo GetScreenFrom(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var screen = handle != System.IntPtr.Zero
                ? System.Windows.Forms.Screen.FromHandle(handle)
                : System.Windows.Forms.Screen.PrimaryScreen;
            return new ScreenInfo(screen, window);
        }
    }
}
