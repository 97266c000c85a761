using System.Runtime.InteropServices;
using System.Security;

namespace Melratra
{
    /// <summary>
    /// Windows calls that are safe for any caller.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Compares two strings the way Explorer orders names: digit runs are compared as numbers
        /// (so "file2" comes before "file10") and case is ignored.
        /// </summary>
        /// <returns>Less than 0 if psz1 comes first, 0 if they are equal, more than 0 if psz2 comes first.</returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
