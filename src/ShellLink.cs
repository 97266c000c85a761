using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Melratra
{
    /// <summary>
    /// Reads a shortcut (.lnk) through the shell's IShellLink object. The file is loaded in the
    /// constructor, which throws when it cannot be read; Dispose releases the COM object.
    /// </summary>
    public class ShellLink : IDisposable
    {
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        /// <summary>
        /// IShellLinkW; only its first method is declared, the one read here.
        /// </summary>
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        }

        private const int STGM_READ = 0;
        private const int MAX_PATH = 260;

        private object link;

        public ShellLink(string linkFile)
        {
            link = new CShellLink();
            try
            {
                ((IPersistFile)link).Load(linkFile, STGM_READ);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The target's path; empty when the shortcut points at no file system item (e.g. a
        /// shell folder such as Control Panel).
        /// </summary>
        public string TargetPath
        {
            get
            {
                StringBuilder sb = new StringBuilder(MAX_PATH * 4);
                ((IShellLinkW)link).GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                return sb.ToString();
            }
        }

        public void Dispose()
        {
            if (link != null)
            {
                Marshal.FinalReleaseComObject(link);
                link = null;
            }
        }
    }
}
