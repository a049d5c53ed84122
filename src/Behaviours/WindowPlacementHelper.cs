/*
 * Wraps the user32 GetWindowPlacement and SetWindowPlacement calls for WPF windows, taking the
 * native handle from WindowInteropHelper. It also declares two serializable integer value types, a
 * point and a rectangle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TordeZo.BuildingAcoustics.Behaviours
{
    public static class WindowPlacementHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowPlacement lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WindowPlacement lpwndpl);

        /// <summary>
        /// Before the native call, length is reset to the struct's marshalled size and flags are
        /// cleared, and a show command of 2 is replaced by 1, so that state is never restored. A
        /// placement whose flags are -1 is skipped, and any exception is swallowed, leaving the
        /// window as it was.
        /// </summary>
        public static void SetWindowPlacement(Window window, WindowPlacement placement)
        {
            try
            {
                placement.length = Marshal.SizeOf(typeof(WindowPlacement));

                if (placement.flags == -1)
                {
                    return;
                }

                placement.flags = 0;
                placement.showCmd = (placement.showCmd == 2 ? 1 : placement.showCmd);
                var hwnd = new WindowInteropHelper(window).Handle;
                SetWindowPlacement(hwnd, ref placement);
            }
            catch { }
        }

        /// <summary>
        /// Reads the current placement of the window's handle. The boolean result of the native
        /// call is not checked.
        /// </summary>
        public static WindowPlacement GetWindowPlacement(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            WindowPlacement placement;
            GetWindowPlacement(hwnd, out placement);
            return placement;
        }
    }

    [Serializable]
    public struct Point
    {
        public Point(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X;
        public int Y;
    }

    [Serializable]
    public struct Rect
    {
        public Rect(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
