/*
 * Wraps a WPF drag data object so drops of virtual files give usable results. GetData dispatches
 * on the format: the descriptor formats return parsed names, FileContents returns one stream per
 * file, and any other format goes to WPF. For contents, the descriptor is parsed first (Unicode
 * preferred) for the file count and any declared sizes. The COM IDataObject is then asked once per
 * index with lindex set, accepting an HGLOBAL, IStream or IStorage medium. Each medium is copied
 * into a managed MemoryStream and released in a finally block. The constructor's cast throws if
 * the WPF object is not also a COM IDataObject.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using ComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace Melratra
{
    /// <summary>
    /// Reads what Outlook (and other virtual file sources) puts in a drag: the file names from
    /// "FileGroupDescriptor"/"FileGroupDescriptorW" as string[] and every file's bytes from
    /// "FileContents" as MemoryStream[], paired by index. WPF only hands out the first
    /// FileContents entry, so the others are read through the drag's COM data object, one index
    /// at a time.
    /// </summary>
    public class OutlookDataObject
    {
        // FILEDESCRIPTOR: 72 bytes of flags, CLSID, sizes, attributes and times, then the name
        // as 260 chars (ANSI 1 byte each, Unicode 2).
        private const int DescriptorNameOffset = 72;
        /// <summary>
        /// Name field length in chars, fixed in every descriptor.
        /// </summary>
        private const int MaxPath = 260;
        /// <summary>
        /// Flag in a descriptor's dwFlags that marks nFileSizeHigh and nFileSizeLow as valid.
        /// </summary>
        private const int FD_FILESIZE = 0x00000040;

        /// <summary>
        /// Modes for the in-memory compound file that ReadStorage creates: new, read-write,
        /// exclusive.
        /// </summary>
        private const int STGM_READWRITE = 0x00000002;
        private const int STGM_SHARE_EXCLUSIVE = 0x00000010;
        private const int STGM_CREATE = 0x00001000;
        /// <summary>
        /// Makes Stat skip allocating the element's name, which is not used.
        /// </summary>
        private const int STATFLAG_NONAME = 1;
        private const int STREAM_SEEK_SET = 0;

        /// <summary>
        /// Both fields hold the same object: the WPF view serves named formats, and the COM view
        /// serves per-index FORMATETC requests.
        /// </summary>
        private readonly System.Windows.IDataObject underlyingDataObject;
        private readonly ComDataObject comUnderlyingDataObject;

        public OutlookDataObject(System.Windows.IDataObject underlyingDataObject)
        {
            this.underlyingDataObject = underlyingDataObject;
            this.comUnderlyingDataObject = (ComDataObject)underlyingDataObject;
        }

        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptor":
                case "FileGroupDescriptorW":
                    long[] sizes;
                    // Only the names are returned here; the sizes are discarded.
                    return ReadFileNames(format, out sizes);
                case "FileContents":
                    return ReadFileContents();
                default:
                    return underlyingDataObject.GetData(format);
            }
        }

        // The names in a FILEGROUPDESCRIPTOR(W), and each file's size where the descriptor gives
        // one (-1 where not).
        private string[] ReadFileNames(string format, out long[] sizes)
        {
            // Layout: a 4-byte count at offset 0, then the descriptors back to back.
            bool unicode = format == "FileGroupDescriptorW";
            MemoryStream descriptor = (MemoryStream)underlyingDataObject.GetData(format, true);
            byte[] bytes = descriptor.ToArray();

            int count = BitConverter.ToInt32(bytes, 0);
            int charSize = unicode ? 2 : 1;
            // For example, a Unicode descriptor is 72 + 520 = 592 bytes and an ANSI one is 72 +
            // 260 = 332.
            int descriptorSize = DescriptorNameOffset + MaxPath * charSize;

            string[] names = new string[count];
            sizes = new long[count];
            for (int i = 0; i < count; i++)
            {
                // For example, the second Unicode descriptor (i = 1) starts at 4 + 592 = 596.
                int descriptorStart = 4 + i * descriptorSize;
                int flags = BitConverter.ToInt32(bytes, descriptorStart);
                // nFileSizeHigh at offset 64 is shifted up 32 bits and combined with nFileSizeLow
                // at 68. For example, high 1 and low 16 give 4294967312.
                sizes[i] = (flags & FD_FILESIZE) != 0
                    ? ((long)BitConverter.ToUInt32(bytes, descriptorStart + 64) << 32) | BitConverter.ToUInt32(bytes, descriptorStart + 68)
                    : -1;

                int start = descriptorStart + DescriptorNameOffset;
                int length = 0;
                // The name ends at its first zero char, at the latest after MaxPath chars.
                while (length < MaxPath * charSize
                    && (bytes[start + length] != 0 || (unicode && bytes[start + length + 1] != 0)))
                    length += charSize;
                names[i] = unicode
                    ? Encoding.Unicode.GetString(bytes, start, length)
                    : Encoding.Default.GetString(bytes, start, length);
            }
            return names;
        }

        private MemoryStream[] ReadFileContents()
        {
            // Unicode is preferred when both descriptors are present. The names serve only for the
            // count and the per-index sizes.
            string format = underlyingDataObject.GetDataPresent("FileGroupDescriptorW") ? "FileGroupDescriptorW" : "FileGroupDescriptor";
            long[] sizes;
            string[] names = ReadFileNames(format, out sizes);

            MemoryStream[] contents = new MemoryStream[names.Length];
            // contents[i] matches names[i]. An exception for any one index ends the whole call.
            for (int i = 0; i < names.Length; i++)
                contents[i] = ReadFileContents(i, sizes[i]);
            return contents;
        }

        private MemoryStream ReadFileContents(int index, long size)
        {
            FORMATETC formatetc = new FORMATETC();
            // FORMATETC takes the clipboard format id as a short.
            formatetc.cfFormat = (short)System.Windows.DataFormats.GetDataFormat("FileContents").Id;
            formatetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
            formatetc.lindex = index;
            formatetc.ptd = IntPtr.Zero;
            // Lists every medium accepted; the source picks one and reports it in medium.tymed.
            formatetc.tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE | TYMED.TYMED_HGLOBAL;

            STGMEDIUM medium;
            // A failing result from the source surfaces here as an exception, before the try
            // block.
            comUnderlyingDataObject.GetData(ref formatetc, out medium);
            try
            {
                switch (medium.tymed)
                {
                    case TYMED.TYMED_HGLOBAL:
                        return new MemoryStream(ReadHGlobal(medium.unionmember, size));
                    case TYMED.TYMED_ISTREAM:
                        return ReadStream(medium.unionmember);
                    case TYMED.TYMED_ISTORAGE:
                        return new MemoryStream(ReadStorage(medium.unionmember));
                    default:
                        throw new NotSupportedException("Dropped file " + index + " comes in an unknown medium: " + medium.tymed);
                }
            }
            finally
            {
                // Frees the memory block or releases the stream or storage, as the medium says.
                // Its data has already been copied out by then.
                ReleaseStgMedium(ref medium);
            }
        }

        // A memory block may be larger than the file in it; the descriptor's size, when given,
        // is the file's.
        private static byte[] ReadHGlobal(IntPtr hGlobal, long size)
        {
            IntPtr source = GlobalLock(hGlobal);
            try
            {
                long blockSize = (long)GlobalSize(hGlobal).ToUInt64();
                // For example, a declared size of 1000 in a 1024-byte block copies 1000 bytes;
                // with size -1 all 1024 are copied.
                byte[] data = new byte[size >= 0 && size < blockSize ? size : blockSize];
                Marshal.Copy(source, data, 0, data.Length);
                return data;
            }
            finally
            {
                // Pairs with GlobalLock even if the copy throws.
                GlobalUnlock(hGlobal);
            }
        }

        private static MemoryStream ReadStream(IntPtr unknown)
        {
            IStream stream = (IStream)Marshal.GetObjectForIUnknown(unknown);
            // IStream.Read writes its byte count through a pointer, so a small native buffer is
            // allocated for it.
            IntPtr bytesRead = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                try
                {
                    // Rewinds to the start so the whole file is read.
                    stream.Seek(0, STREAM_SEEK_SET, IntPtr.Zero);
                }
                catch (COMException)
                {
                    // A stream that cannot seek is read from where it stands.
                }

                MemoryStream result = new MemoryStream();
                byte[] buffer = new byte[65536];
                while (true)
                {
                    // Zeroed before each call, so a Read that writes no count ends the loop.
                    Marshal.WriteInt32(bytesRead, 0);
                    stream.Read(buffer, buffer.Length, bytesRead);
                    int read = Marshal.ReadInt32(bytesRead);
                    if (read <= 0) break;
                    result.Write(buffer, 0, read);
                }
                // Rewound so the caller reads from the start.
                result.Position = 0;
                return result;
            }
            finally
            {
                Marshal.FreeCoTaskMem(bytesRead);
                // Drops the reference taken by GetObjectForIUnknown; the medium itself is released
                // by the caller's ReleaseStgMedium.
                Marshal.ReleaseComObject(stream);
            }
        }

        // A mail item comes as a storage: it is copied into a compound file in memory, whose
        // bytes are the .msg file.
        private static byte[] ReadStorage(IntPtr unknown)
        {
            IStorage storage = (IStorage)Marshal.GetObjectForIUnknown(unknown);
            ILockBytes lockBytes = null;
            IStorage copy = null;
            try
            {
                // The lock bytes are created on new memory that is freed when they are released.
                // ThrowExceptionForHR turns a failing HRESULT into an exception.
                Marshal.ThrowExceptionForHR(CreateILockBytesOnHGlobal(IntPtr.Zero, true, out lockBytes));
                Marshal.ThrowExceptionForHR(StgCreateDocfileOnILockBytes(lockBytes, STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE, 0, out copy));

                // No exclusions, so every stream and sub-storage is copied. Commit and then Flush
                // make the in-memory bytes complete before they are read.
                storage.CopyTo(0, null, IntPtr.Zero, copy);
                copy.Commit(0);
                lockBytes.Flush();

                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                // Stat gives the total byte size of the compound file in memory.
                lockBytes.Stat(out stat, STATFLAG_NONAME);

                byte[] data = new byte[(int)stat.cbSize];
                lockBytes.ReadAt(0, data, data.Length, IntPtr.Zero);
                return data;
            }
            finally
            {
                if (copy != null) Marshal.ReleaseComObject(copy);
                if (lockBytes != null) Marshal.ReleaseComObject(lockBytes);
                Marshal.ReleaseComObject(storage);
            }
        }

        /// <summary>
        /// COM reaches methods by position from the start of the interface, so the methods after
        /// Commit can be left out.
        /// </summary>
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            // Slots in the interface's order; only CopyTo and Commit are called.
            [return: MarshalAs(UnmanagedType.Interface)]
            IStream CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);
            [return: MarshalAs(UnmanagedType.Interface)]
            IStream OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, int grfMode, int reserved2);
            [return: MarshalAs(UnmanagedType.Interface)]
            IStorage CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);
            [return: MarshalAs(UnmanagedType.Interface)]
            IStorage OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, int grfMode, IntPtr snbExclude, int reserved);
            void CopyTo(int ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude, [MarshalAs(UnmanagedType.Interface)] IStorage pstgDest);
            void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [MarshalAs(UnmanagedType.Interface)] IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);
            void Commit(int grfCommitFlags);
        }

        /// <summary>
        /// All seven methods are declared in their interface order. ReadAt fills the managed array,
        /// sized by cb.
        /// </summary>
        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long ulOffset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, int cb, IntPtr pcbRead);
            void WriteAt(long ulOffset, IntPtr pv, int cb, IntPtr pcbWritten);
            void Flush();
            void SetSize(long cb);
            void LockRegion(long libOffset, long cb, int dwLockType);
            void UnlockRegion(long libOffset, long cb, int dwLockType);
            void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
        }

        /// <summary>
        /// Returns an HRESULT, which ReadStorage checks with ThrowExceptionForHR.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, out ILockBytes ppLkbyt);

        [DllImport("ole32.dll")]
        private static extern int StgCreateDocfileOnILockBytes(ILockBytes plkbyt, int grfMode, int reserved, out IStorage ppstgOpen);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        /// <summary>
        /// Returns a pointer to the memory block's bytes; ReadHGlobal pairs it with GlobalUnlock.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);
    }
}
