/*
 * Calls NetShareEnum once, copies each SHARE_INFO_1 it returns from the native buffer into a
 * managed list, frees that buffer and returns the list as an array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melratra
{
    /// <summary>
    /// Lists the shares a computer offers, through NetShareEnum at level 1 (name, type, remark).
    /// </summary>
    public class GetNetShares
    {
        private const int NERR_Success = 0;
        /// <summary>
        /// Lets the API allocate as much as it needs, so one call returns every entry and the
        /// resume handle is never followed up.
        /// </summary>
        private const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

        /// <summary>
        /// Must match the native field order; the Unicode charset marshals the two pointers as
        /// UTF-16 strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string servername, int level, out IntPtr bufptr, uint prefmaxlen,
            out int entriesread, out int totalentries, ref int resume_handle);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// A computer that cannot be reached, or that refuses the listing, gives an empty array.
        /// </summary>
        public SHARE_INFO_1[] EnumNetShares(string server)
        {
            List<SHARE_INFO_1> shares = new List<SHARE_INFO_1>();
            IntPtr buffer = IntPtr.Zero;
            int entriesRead;
            int totalEntries;
            int resumeHandle = 0;

            int result = NetShareEnum(server, 1, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resumeHandle);
            try
            {
                // Only a success code reads entries; any other code leaves the array empty.
                if (result == NERR_Success && buffer != IntPtr.Zero)
                {
                    int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
                    IntPtr current = buffer;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        shares.Add((SHARE_INFO_1)Marshal.PtrToStructure(current, typeof(SHARE_INFO_1)));
                        // The entries lie back to back, so each one starts size bytes after the
                        // last.
                        current = new IntPtr(current.ToInt64() + size);
                    }
                }
            }
            finally
            {
                // The API allocated the buffer, so it is freed here even if marshalling throws.
                if (buffer != IntPtr.Zero)
                    NetApiBufferFree(buffer);
            }

            return shares.ToArray();
        }
    }
}
