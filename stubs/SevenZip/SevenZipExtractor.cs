// Stands in for SevenZipSharp's SevenZipExtractor (not served by any registry here): unpacks zip
// (with its password), 7z, rar, arj, tar and gz, bz2, xz or lzip compressed tar archives through the
// SharpCompress package, with the progress events WindowExtract follows.
using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

namespace SevenZip
{
    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private Stream file;
        private IArchive archive;
        private IReader reader;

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
                else reader = ReaderFactory.Open(file, options);
            }
            catch
            {
                Dispose();
                throw;
            }
            PreserveDirectoryStructure = true;
        }

        /// <summary>
        /// When false, every file lands directly in the output folder.
        /// </summary>
        public bool PreserveDirectoryStructure { get; set; }

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// Unpacks every entry under directory, overwriting files of the same name. An entry whose
        /// name would lead outside that folder throws. Progress is reported by the archive's bytes read.
        /// </summary>
        public void ExtractArchive(string directory)
        {
            if (reader == null) throw new ObjectDisposedException(nameof(SevenZipExtractor));

            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;

            long total = file.Length;
            byte percent = 0;
            byte[] buffer = new byte[81920];
            while (reader.MoveToNextEntry())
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
                using (Stream source = reader.OpenEntryStream())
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
                if (entry.LastModifiedTime.HasValue) File.SetLastWriteTime(target, entry.LastModifiedTime.Value);
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (reader != null) reader.Dispose();
            if (archive != null) archive.Dispose();
            if (file != null) file.Dispose();
            reader = null;
            archive = null;
            file = null;
        }
    }
}
