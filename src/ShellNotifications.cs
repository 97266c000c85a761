using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Melratra
{
    /// <summary>
    /// Registers a window for the shell's change notices (media put into or taken out of a drive)
    /// and reads each notice the window receives as message 0x401.
    /// </summary>
    public class ShellNotifications
    {
        [Flags]
        public enum SHCNE : uint
        {
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040
        }

        public enum CSIDL
        {
            CSIDL_DESKTOP = 0x0000
        }

        // The message the shell posts to the registered window: WM_USER + 1, which the window's
        // message hook reads.
        private const uint WM_SHNOTIFY = 0x401;

        private const int SHCNRF_InterruptLevel = 0x0001;
        private const int SHCNRF_ShellLevel = 0x0002;
        private const int SHCNRF_NewDelivery = 0x8000;

        // Set on notices that come from the interrupt level; not part of the event itself.
        private const uint SHCNE_INTERRUPT = 0x80000000;

        /// <summary>
        /// Every notice read so far, as NotifyInfos, the newest last.
        /// </summary>
        public ArrayList NotificationsReceived = new ArrayList();

        private uint notifyId;
        private IntPtr folderPidl = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Recursively;
        }

        [DllImport("shell32.dll")]
        private static extern uint SHChangeNotifyRegister(IntPtr hWnd, int fSources, SHCNE fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pFsne);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        private static extern IntPtr SHChangeNotification_Lock(IntPtr hChange, uint dwProcId, out IntPtr pppidl, out uint plEvent);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHChangeNotification_Unlock(IntPtr hLock);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

        /// <summary>
        /// Asks the shell to post media notices under folder to hWnd. Returns false when the
        /// folder or the registration fails.
        /// </summary>
        public bool RegisterChangeNotify(IntPtr hWnd, CSIDL folder, bool recursively)
        {
            if (notifyId != 0) return true;

            IntPtr pidl;
            if (SHGetSpecialFolderLocation(IntPtr.Zero, folder, out pidl) != 0 || pidl == IntPtr.Zero)
                return false;

            // The folder's ID list is kept for as long as the registration lives.
            folderPidl = pidl;

            SHChangeNotifyEntry entry = new SHChangeNotifyEntry();
            entry.pIdl = folderPidl;
            entry.Recursively = recursively;

            notifyId = SHChangeNotifyRegister(hWnd,
                SHCNRF_InterruptLevel | SHCNRF_ShellLevel | SHCNRF_NewDelivery,
                SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED,
                WM_SHNOTIFY, 1, ref entry);

            return notifyId != 0;
        }

        /// <summary>
        /// Reads the notice carried by the message's wParam/lParam and adds it to
        /// NotificationsReceived. Returns false when the message holds no shell notice.
        /// </summary>
        public bool NotificationReceipt(IntPtr wParam, IntPtr lParam)
        {
            IntPtr pidls;
            uint lEvent;
            IntPtr hLock = SHChangeNotification_Lock(wParam, unchecked((uint)lParam.ToInt64()), out pidls, out lEvent);
            if (hLock == IntPtr.Zero) return false;

            try
            {
                NotifyInfos info = new NotifyInfos((SHCNE)(lEvent & ~SHCNE_INTERRUPT));
                if (pidls != IntPtr.Zero)
                {
                    info.Item1 = PathFromPidl(Marshal.ReadIntPtr(pidls));
                    info.Item2 = PathFromPidl(Marshal.ReadIntPtr(pidls, IntPtr.Size));
                }
                NotificationsReceived.Add(info);
            }
            finally
            {
                SHChangeNotification_Unlock(hLock);
            }
            return true;
        }

        // The file system path of an ID list, e.g. "E:\" for a drive; empty for none.
        private static string PathFromPidl(IntPtr pidl)
        {
            if (pidl == IntPtr.Zero) return "";
            StringBuilder path = new StringBuilder(260);
            if (SHGetPathFromIDListW(pidl, path)) return path.ToString();
            return "";
        }
    }
}
