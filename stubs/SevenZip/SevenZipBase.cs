// Stands in for SevenZipSharp's SevenZip namespace (not served by any registry here): the shared
// base, enums and event arguments that WindowCompress and WindowExtract use. Zip archives are written
// through System.IO.Compression and archives are read through SharpCompress; there is no native 7z library.
using System;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// The callers point this at 7z.dll / 7z64.dll. System.IO.Compression and SharpCompress
        /// need no native library, so there is nothing to load and the path is only kept.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }

        internal static string LibraryPath { get; private set; }
    }

    /// <summary>
    /// The order follows the library's, so index 1 is Zip. Only Zip is written.
    /// </summary>
    public enum OutArchiveFormat
    {
        SevenZip,
        Zip,
    }

    public enum CompressionMethod
    {
        Default,
    }

    public enum CompressionLevel
    {
        Normal,
    }

    public enum CompressionMode
    {
        Create,
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta)
        {
            PercentDone = percentDone;
            PercentDelta = percentDelta;
        }

        /// <summary>
        /// Percent of the work done so far, 0 to 100.
        /// </summary>
        public byte PercentDone { get; private set; }

        /// <summary>
        /// Percent done since the previous report.
        /// </summary>
        public byte PercentDelta { get; private set; }
    }

    public class FileNameEventArgs : EventArgs
    {
        public FileNameEventArgs(string fileName, byte percentDone)
        {
            FileName = fileName;
            PercentDone = percentDone;
        }

        public string FileName { get; private set; }

        public byte PercentDone { get; private set; }
    }
}
