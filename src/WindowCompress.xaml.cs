/*
 * Compresses the given files and folders into a zip placed next to the first item. Init begins
 * writing the archive to a randomly named temporary file at once, while the dialog asks for the
 * archive's name. When compression finishes, CompressingDone waits until the user either confirms
 * a name or cancels. It then renames the temporary file to the chosen name or deletes it, and
 * closes the window. Two token sources control that wait, and OnClosing blocks closing until the
 * work is done unless Terminate is used.
 */
using Alphaleonis.Win32.Filesystem;
using SevenZip;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public partial class WindowCompress : Window
    {
        /// <summary>
        /// Cancelled by OK or Cancel; this releases the indefinite wait in CompressingDone.
        /// </summary>
        CancellationTokenSource FilenameTokenSource;
        /// <summary>
        /// Cancelled only by Cancel; CompressingDone checks it to choose between deleting and
        /// renaming the temporary file.
        /// </summary>
        CancellationTokenSource CancelZipTokenSource;
        private string Location;
        private string FilenameFinal;
        private string FilenameTemp;
        /// <summary>
        /// Set once the temporary file has been renamed or deleted; after that, closing is allowed.
        /// </summary>
        private bool Finished;
        /// <summary>
        /// Stays true except when Terminate closes the window early.
        /// </summary>
        private bool preventClose;

        public WindowCompress()
        {
            Location = "";
            FilenameFinal = "";
            FilenameTemp = "";
            Finished = false;
            preventClose = true;
            InitializeComponent();
            cb_Format.ItemsSource = Enum.GetNames(typeof(SevenZip.OutArchiveFormat));
            cb_Format.SelectedIndex = 1;
            FileNameTXT.Focus();
        }

        private void cmp_Compressing(object sender, ProgressEventArgs e)
        {
            // The progress bar adds up the per-event deltas; it is reset to 0 when compression
            // finishes.
            pb_Compress.Value += e.PercentDelta;
        }

        private void cmp_FileCompressionStarted(object sender, FileNameEventArgs e)
        {
        }

        private void cmp_CompressionFinished(object sender, EventArgs e)
        {
            this.pb_Compress.Value = 0;
            CompressingDone();
        }


        /// <summary>
        /// Task.Delay(-1, token) waits with no timeout, so the finished archive stays under its
        /// temporary name until the token is cancelled. The cancellation exception is the expected
        /// way to continue, and is swallowed.
        /// </summary>
        private async void CompressingDone()
        {
            try
            {
                await Task.Delay(-1, FilenameTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }

            try
            {
                // Errors while deleting or renaming are ignored, so the window still closes.
                if (CancelZipTokenSource.IsCancellationRequested)
                    Alphaleonis.Win32.Filesystem.File.Delete(FilenameTemp);
                else
                    Alphaleonis.Win32.Filesystem.File.Move(FilenameTemp, FilenameFinal);
            }
            catch
            {
            }

            Finished = true;
            Close();
        }


        /// <summary>
        /// The library path is set before any compressor is created. The 64-bit process loads
        /// 7z64.dll and the 32-bit process loads 7z.dll, both from the executable's folder.
        /// </summary>
        public void Init(List<string> filesToArchive)
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string libraryPath;
            if (Environment.Is64BitProcess)
                libraryPath = Path.Combine(executableLocation, "7z64.dll");
            else
                libraryPath = Path.Combine(executableLocation, "7z.dll");

            SevenZipCompressor.SetLibraryPath(libraryPath);
            FilenameTokenSource = new CancellationTokenSource();
            CancelZipTokenSource = new CancellationTokenSource();

            // Only the first item's name is checked. That item also fixes the folder where the
            // archive is written.
            if (cHelperFiles.ContainsInvalidFilenameCharacters(Path.GetFileName(filesToArchive[0])))
            {
                MyEventAggregator.TwoMessages(false, "", string.Format((string)Application.Current.FindResource("MSG_F_InvalidCharacters"), filesToArchive[0]));
                // Nothing is compressed, so CompressingDone never runs; the window closes here.
                Terminate();
                return;
            }

            Location = Path.GetDirectoryName(filesToArchive[0]);

            Random rnd = new Random();
            // Next(int.MaxValue) gives a value from 0 to int.MaxValue - 1, which forms the suffix
            // of the temporary file name in Location.
            int rndInt = rnd.Next(int.MaxValue);
            FilenameTemp = Path.Combine(Location, "OneCommanderTempArchive" + rndInt);

            System.IO.FileStream fileStream = new System.IO.FileStream(FilenameTemp, System.IO.FileMode.Create);
            try
            {
                SevenZipCompressor Compressor = new SevenZipCompressor();
                Compressor.CompressionMethod = SevenZip.CompressionMethod.Default;
                Compressor.CompressionLevel = SevenZip.CompressionLevel.Normal;
                Compressor.CompressionMode = SevenZip.CompressionMode.Create;
                Compressor.DirectoryStructure = true;
                Compressor.PreserveDirectoryRoot = false;
                Compressor.ArchiveFormat = SevenZip.OutArchiveFormat.Zip;

                Compressor.Compressing += new EventHandler<SevenZip.ProgressEventArgs>(cmp_Compressing);
                Compressor.FileCompressionStarted += new EventHandler<SevenZip.FileNameEventArgs>(cmp_FileCompressionStarted);
                Compressor.CompressionFinished += new EventHandler<EventArgs>(cmp_CompressionFinished);

                // Maps each entry name in the archive to its full path on disk. A top-level file
                // is stored under its bare name. Dictionary.Add throws on a repeated key, and that
                // exception leaves Init through the finally block.
                Dictionary<string, string> tempNameDictionary = new Dictionary<string, string>();
                foreach (string filename in filesToArchive)
                {
                    if (cHelperFiles.isFile(filename))
                        tempNameDictionary.Add(Path.GetFileName(filename), filename);
                    else
                        AddFilesFromDirectoryToDictionary(tempNameDictionary, filename);
                }

                Compressor.CompressFileDictionary(tempNameDictionary, fileStream, "");
            }
            finally
            {
                // The stream is disposed whether compression succeeds or throws.
                if (fileStream != null)
                    fileStream.Dispose();
            }
        }

        static void AddFilesFromDirectoryToDictionary(Dictionary<string, string> filesDictionary, string pathToDirectory)
        {
            DirectoryInfo currentDirectoryInfo = new DirectoryInfo(pathToDirectory);
            FileInfo[] allFiles = currentDirectoryInfo.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
            foreach (FileInfo fileInArchiveInfo in allFiles)
            {
                // The key is the path relative to the folder's parent, lowercased, so the folder
                // itself becomes the top entry. For example, C:\a\b\x.txt added from C:\a\b gives
                // b\x.txt. A parent that is a drive root already ends with its separator.
                filesDictionary.Add(fileInArchiveInfo.FullName.Replace(Path.AddTrailingDirectorySeparator(currentDirectoryInfo.Parent.FullName), "").ToLower(), fileInArchiveInfo.FullName);
            }
        }

        /// <summary>
        /// An existing target makes OK do nothing, so the user can type another name.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string destination = Path.Combine(Location, FileNameTXT.Text + ".zip");
            if (Alphaleonis.Win32.Filesystem.File.Exists(destination))
            {
                System.Windows.MessageBox.Show("File exists");
                return;
            }

            // FilenameFinal is set before the token is cancelled, so the waiting CompressingDone
            // renames the file to this name.
            FilenameFinal = destination;
            FilenameTokenSource.Cancel();
            statusPanel.Visibility = Visibility.Visible;
            dialog.Visibility = Visibility.Collapsed;
        }

        public void Terminate()
        {
            preventClose = false;
            Close();
        }
        /// <summary>
        /// The window can't be closed until CompressingDone finishes, unless Terminate has cleared
        /// preventClose.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels every close attempt until Finished is true, unless preventClose has been
            // cleared.
            e.Cancel = !Finished && preventClose;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling both tokens makes CompressingDone delete the temporary file instead of
            // renaming it.
            CancelZipTokenSource.Cancel();
            FilenameTokenSource.Cancel();
        }
    }
}
