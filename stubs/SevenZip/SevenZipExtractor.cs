// Stands in for SevenZipSharp's SevenZipExtractor (not served by any registry here): unpacks zip
// (with its password), 7z, rar, arj, tar and gz, bz2, xz or lzip compressed tar archives, and a single
// bz2, xz or lzip compressed file, through the SharpCompress package, with the progress events
// WindowExtract follows.
using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.LZMA;
using SharpCompress.Compressors.Xz;
using SharpCompress.IO;
using SharpCompress.Readers;

namespace SevenZip
{
    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private Stream file;
        private IArchive archive;
        private IReader reader;
        private Stream single;
        private string singleName;

        /// <summary>
        /// Opens the archive at once, so a file that is not a readable archive throws here.
        /// </summary>
        public SevenZipExtractor(string archiveFullName) : this(archiveFullName, null)
        {
        }

        /// <summary>
        /// A wrong password throws when the first encrypted entry is extracted.
        /// </summary>
        public SevenZipExtractor(string archiveFullName, string password)
        {
            file = File.OpenRead(archiveFullName);
            ReaderOptions options = new ReaderOptions { Password = password, LeaveStreamOpen = true };
            try
            {
                // 7z needs random access, so it is read as a whole archive; the rest stream.
                bool sevenZip = SevenZipArchive.IsSevenZipFile(file);
                file.Position = 0;
                if (sevenZip)
                {
                    archive = SevenZipArchive.Open(file, options);
                    reader = archive.ExtractAllEntries();
                }
                else
                {
                    try
                    {
                        reader = ReaderFactory.Open(file, options);
                    }
                    catch
                    {
                        // A bzip2, xz or lzip file that holds no tar is one compressed file. The
                        // reader may have closed the stream when it failed.
                        file.Dispose();
                        file = File.OpenRead(archiveFullName);
                        single = Decompress(file);
                        if (single == null) throw;
                        singleName = Path.GetFileNameWithoutExtension(archiveFullName);
                    }
                }
            }
            catch
            {
                Dispose();
                throw;
            }
            PreserveDirectoryStructure = true;
        }

        private static Stream Decompress(Stream stream)
        {
            bool bzip2 = BZip2Stream.IsBZip2(stream);
            stream.Position = 0;
            bool xz = XZStream.IsXZStream(stream);
            stream.Position = 0;
            bool lzip = LZipStream.IsLZipFile(stream);
            stream.Position = 0;
            // The bzip2 stream closes its source at the end; the progress still reads the file's position.
            if (bzip2) return new BZip2Stream(new SharpCompressStream(stream, true), SharpCompress.Compressors.CompressionMode.Decompress, true);
            if (xz) return new XZStream(stream);
            if (lzip) return new LZipStream(stream, SharpCompress.Compressors.CompressionMode.Decompress);
            return null;
        }

        /// <summary>
        /// When false, every file lands directly in the output folder.
        /// </summary>
        public bool PreserveDirectoryStructure { get; set; }

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// Unpacks every entry under directory, overwriting files of the same name. An entry whose
        /// name would lead outside that folder throws. A single compressed file is written under the
        /// archive's name without its last extension. Progress is reported by the archive's bytes read.
        /// </summary>
        public void ExtractArchive(string directory)
        {
            if (reader == null && single == null) throw new ObjectDisposedException(nameof(SevenZipExtractor));

            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;

            byte percent = 0;
            if (single != null) Write(single, root + singleName, ref percent);
            else while (reader.MoveToNextEntry())
            {
                var entry = reader.Entry;
                if (entry.IsDirectory && !PreserveDirectoryStructure) continue;

                string name = entry.Key.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                if (!PreserveDirectoryStructure) name = Path.GetFileName(name);
                string target = Path.GetFullPath(Path.Combine(root, name));
                if (!(target + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry leads outside the output folder: " + entry.Key);

                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream source = reader.OpenEntryStream()) Write(source, target, ref percent);
                if (entry.LastModifiedTime.HasValue) File.SetLastWriteTime(target, entry.LastModifiedTime.Value);
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        private void Write(Stream source, string target, ref byte percent)
        {
            long total = file.Length;
            byte[] buffer = new byte[81920];
            using (Stream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    byte now = (byte)(total == 0 ? 100 : Math.Min(100, file.Position * 100 / total));
                    if (now != percent)
                    {
                        Extracting?.Invoke(this, new ProgressEventArgs(now, (byte)(now - percent)));
                        percent = now;
                    }
                }
            }
        }

        public void Dispose()
        {
            if (single != null) single.Dispose();
            if (reader != null) reader.Dispose();
            if (archive != null) archive.Dispose();
            if (file != null) file.Dispose();
            reader = null;
            single = null;
            archive = null;
            file = null;
        }
    }
}
