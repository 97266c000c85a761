using System.Runtime.InteropServices;

namespace Melratra
{
    /// <summary>
    /// Window rectangle in screen pixels as user32 GetWindowRect fills it (PrintWindowHelper).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }
}
