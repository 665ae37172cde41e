using System.Drawing;
using System.Runtime.InteropServices;

namespace Quarelix.Core.Win32
{
    /// <summary>
    /// The Win32 RECT structure, as GetWindowRect and GetClientRect fill it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int X { get { return Left; } }

        public int Y { get { return Top; } }

        public int Width { get { return Right - Left; } }

        public int Height { get { return Bottom - Top; } }

        /// <summary>
        /// Setting it moves the rectangle and keeps its size.
        /// </summary>
        public Point Location
        {
            get { return new Point(Left, Top); }
            set
            {
                int width = Width;
                int height = Height;
                Left = value.X;
                Top = value.Y;
                Right = Left + width;
                Bottom = Top + height;
            }
        }

        public static explicit operator Rectangle(RECT r)
        {
            return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
        }
    }
}
