// Stands in for SevenZipSharp's SevenZipExtractor (not served by any registry here): unpacks zip
// archives through System.IO.Compression, with the progress events WindowExtract follows.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private ZipArchive zip;

        /// <summary>
        /// Opens the archive at once, so a file that is not a zip archive throws here.
        /// </summary>
        public SevenZipExtractor(string archiveFullName)
        {
            zip = ZipFile.OpenRead(archiveFullName);
            PreserveDirectoryStructure = true;
        }

        /// <summary>
        /// System.IO.Compression reads no encrypted entries: an encrypted entry throws when it is
        /// extracted, whatever the password.
        /// </summary>
        public SevenZipExtractor(string archiveFullName, string password) : this(archiveFullName)
        {
        }

        /// <summary>
        /// When false, every file lands directly in the output folder.
        /// </summary>
        public bool PreserveDirectoryStructure { get; set; }

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// Unpacks every entry under directory, overwriting files of the same name. An entry whose
        /// name would lead outside that folder throws. Progress is reported by uncompressed bytes.
        /// </summary>
        public void ExtractArchive(string directory)
        {
            if (zip == null) throw new ObjectDisposedException(nameof(SevenZipExtractor));

            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;

            long total = 0;
            foreach (ZipArchiveEntry entry in zip.Entries)
                total += entry.Length;

            long done = 0;
            byte percent = 0;
            byte[] buffer = new byte[81920];
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                bool isFolder = entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
                if (isFolder && !PreserveDirectoryStructure) continue;

                string name = PreserveDirectoryStructure ? entry.FullName : entry.Name;
                string target = Path.GetFullPath(Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar)));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry leads outside the output folder: " + entry.FullName);

                if (isFolder)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream source = entry.Open())
                using (Stream output = new FileStream(target, FileMode.Create, FileAccess.Write))
                {
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        byte now = (byte)(total == 0 ? 100 : Math.Min(100, done * 100 / total));
                        if (now != percent)
                        {
                            Extracting?.Invoke(this, new ProgressEventArgs(now, (byte)(now - percent)));
                            percent = now;
                        }
                    }
                }
                File.SetLastWriteTime(target, entry.LastWriteTime.LocalDateTime);
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (zip != null) zip.Dispose();
            zip = null;
        }
    }
}
