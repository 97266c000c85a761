using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ConnectToNas
{
    /// <summary>
    /// Opens and closes a connection to a network computer or share through the Windows
    /// networking API (mpr.dll). Both calls return null on success, otherwise the reason.
    /// </summary>
    public class PinvokeWindowsNetworking
    {
        private const int NO_ERROR = 0;
        private const int RESOURCETYPE_ANY = 0x0;
        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = null;
            public string lpRemoteName = null;
            public string lpComment = null;
            public string lpProvider = null;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>
        /// With promptUser set Windows asks for the user name and password (null ones mean the
        /// current login). A trailing separator is dropped: "\\NAS1\" connects to \\NAS1.
        /// </summary>
        public static string connectToRemote(string remoteUNC, string username, string password, bool promptUser)
        {
            NETRESOURCE nr = new NETRESOURCE();
            nr.dwType = RESOURCETYPE_ANY;
            nr.lpRemoteName = remoteUNC.TrimEnd('\\');

            int flags = 0;
            if (promptUser)
                flags = CONNECT_INTERACTIVE | CONNECT_PROMPT;

            int ret = WNetAddConnection2(nr, password, username, flags);
            if (ret == NO_ERROR)
                return null;
            return new Win32Exception(ret).Message;
        }

        /// <summary>
        /// Closes the connection even when files on it are open.
        /// </summary>
        public static string disconnectRemote(string remoteUNC)
        {
            int ret = WNetCancelConnection2(remoteUNC.TrimEnd('\\'), 0, true);
            if (ret == NO_ERROR)
                return null;
            return new Win32Exception(ret).Message;
        }
    }
}
