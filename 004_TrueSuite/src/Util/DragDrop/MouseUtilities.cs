using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace TrueSuite.Util.DragDrop
{
    /// <summary>
    /// Provides information about the mouse
    /// </summary>
    public class MouseUtilities
    {
        /// <summary>
        /// This struct is for setting and retrieving 
        /// mouse cursor positions using the Windows API.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };


        /// <summary>
        /// The sequential layout of two 32-bit integers lets GetCursorPos and ScreenToClient fill
        /// this struct as a native POINT.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Gets the position of the mouse cursor, relative to the Window.
        /// </summary>
        public static Point GetMousePosition(System.Windows.Media.Visual relativeTo)
        {
            Win32Point mouse;
            mouse = new Win32Point();
            GetCursorPos(ref mouse);

            // relativeTo must be shown inside an HWND-hosted window. Otherwise the source is null,
            // and reading its Handle throws.
            HwndSource presentationSource = (HwndSource)PresentationSource.FromVisual(relativeTo);
            ScreenToClient(presentationSource.Handle, ref mouse);
            // ScreenToClient gives the cursor relative to the window's client area. Subtracting
            // the visual's offset from the root makes it relative to relativeTo.
            GeneralTransform transform = relativeTo.TransformToAncestor(presentationSource.RootVisual);
            Point offset = transform.Transform(new Point(0, 0));

            return new Point(mouse.X - offset.X, mouse.Y - offset.Y);
        }
    }
}
