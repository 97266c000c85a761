// Stands in for SevenZipSharp's SevenZipCompressor (not served by any registry here): writes zip
// archives through System.IO.Compression, with the progress events WindowCompress follows.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public class SevenZipCompressor : SevenZipBase
    {
        private static readonly DateTime ZipDateMin = new DateTime(1980, 1, 1);
        private static readonly DateTime ZipDateMax = new DateTime(2107, 12, 31, 23, 59, 58);

        public SevenZipCompressor()
        {
            ArchiveFormat = OutArchiveFormat.SevenZip;
            DirectoryStructure = true;
            PreserveDirectoryRoot = false;
        }

        public OutArchiveFormat ArchiveFormat { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public CompressionLevel CompressionLevel { get; set; }
        public CompressionMode CompressionMode { get; set; }

        /// <summary>
        /// When false, entries are stored under their bare file names.
        /// </summary>
        public bool DirectoryStructure { get; set; }

        /// <summary>
        /// Applies to whole-directory compression; a file dictionary already names every entry.
        /// </summary>
        public bool PreserveDirectoryRoot { get; set; }

        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<FileNameEventArgs> FileCompressionStarted;
        public event EventHandler<EventArgs> CompressionFinished;

        /// <summary>
        /// Writes one entry per pair: the key is the name inside the archive, the value the file on
        /// disk. Progress is reported by bytes read. Zip encryption is not available here, so a
        /// password is refused.
        /// </summary>
        public void CompressFileDictionary(Dictionary<string, string> fileDictionary, Stream archiveStream, string password)
        {
            if (ArchiveFormat != OutArchiveFormat.Zip)
                throw new NotSupportedException("Only zip archives can be written.");
            if (!string.IsNullOrEmpty(password))
                throw new NotSupportedException("Password-protected zip archives can not be written.");

            long total = 0;
            foreach (string file in fileDictionary.Values)
                total += new FileInfo(file).Length;

            long done = 0;
            byte percent = 0;
            byte[] buffer = new byte[81920];
            using (ZipArchive zip = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, string> pair in fileDictionary)
                {
                    string name = DirectoryStructure ? pair.Key : Path.GetFileName(pair.Key);
                    FileCompressionStarted?.Invoke(this, new FileNameEventArgs(pair.Value, percent));

                    ZipArchiveEntry entry = zip.CreateEntry(name.Replace('\\', '/'), System.IO.Compression.CompressionLevel.Optimal);
                    // Zip holds dates from 1980 to 2107 only: the nearest of those is stored.
                    DateTime written = File.GetLastWriteTime(pair.Value);
                    entry.LastWriteTime = written < ZipDateMin ? ZipDateMin : written > ZipDateMax ? ZipDateMax : written;
                    using (Stream source = File.OpenRead(pair.Value))
                    using (Stream target = entry.Open())
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            done += read;
                            byte now = (byte)(total == 0 ? 100 : done * 100 / total);
                            if (now != percent)
                            {
                                Compressing?.Invoke(this, new ProgressEventArgs(now, (byte)(now - percent)));
                                percent = now;
                            }
                        }
                    }
                }
            }
            CompressionFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
