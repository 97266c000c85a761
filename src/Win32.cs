using System.Runtime.InteropServices;

namespace Melratra
{
    /// <summary>
    /// Plain user32 calls the window needs.
    /// </summary>
    internal static class Win32
    {
        public enum SystemMetric
        {
            // Nonzero while the current session is shutting down.
            SM_SHUTTINGDOWN = 0x2000
        }

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);
    }
}
