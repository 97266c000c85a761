/*
 * Extracts an archive through the SevenZip library while showing progress in this window and, if
 * enabled, on the taskbar. Init picks the native DLL, starts a background STA thread that runs the
 * extraction, and returns at once. Progress and completion events arrive on that thread, so each
 * handler posts its work to the window's Dispatcher before touching controls. Completion disposes
 * the extractor and closes the window, and a failure shows a message and closes it too.
 */
using Alphaleonis.Win32.Filesystem;
using SevenZip;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;

namespace Melratra
{
    public partial class WindowExtract : Window
    {
        public WindowExtract()
        {
            InitializeComponent();
        }

        public void Init(string archive, string outputpath, string password)
        {
            ArchiveTXT.Text = archive;
            string libraryPath;
            string position = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The DLL must match the process bitness: 7z64.dll for 64-bit processes, 7z.dll
            // otherwise, both looked up beside this assembly.
            if (Environment.Is64BitProcess)
                libraryPath = Path.Combine(new[] { Path.GetDirectoryName(position), "7z64.dll" });
            else
                libraryPath = Path.Combine(new[] { Path.GetDirectoryName(position), "7z.dll" });
            // A failure here is only reported, and Init carries on.
            try {
                SevenZipBase.SetLibraryPath(libraryPath);
            }catch{
                MyEventAggregator.TwoMessages(false, "", "Unable to set 7z library path. OC may not have not have access rights or dll is missing");
            }

            if (Properties.Settings.Default.TaskbarDisplayEnabled)
            {
                // Taskbar errors are swallowed so the progress display cannot stop the extraction.
                try
                {
                    TaskbarItemInfo = new TaskbarItemInfo();
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    TaskbarItemInfo.ProgressValue = 0;
                }
                catch (Exception) { }
            }

            Title = (string)(Application.Current.FindResource("TXT_Extracting")) + " " + Path.GetFileName(archive) + "...";
            Thread t = new Thread(() =>
            {
                try
                {
                    SevenZipExtractor sze;
                    // A blank or whitespace password opens the archive without one.
                    if (string.IsNullOrWhiteSpace(password))
                        sze = new SevenZipExtractor(archive);
                    else
                        sze = new SevenZipExtractor(archive, password);

                    sze.PreserveDirectoryStructure = true;
                    // Handlers are attached before ExtractArchive starts, so no progress or finish
                    // event is missed.
                    sze.Extracting += this.sze_Extracting;
                    sze.ExtractionFinished += this.sze_ExtractionFinished;

                    sze.ExtractArchive(outputpath);
                }
                catch (Exception)
                {
                    // The message and Close must run on the UI thread, hence the post to the
                    // Dispatcher from the worker.
                    Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_UnableToExtract"));
                        this.Close();
                    }),
                    DispatcherPriority.Background);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private void sze_ExtractionFinished(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(
                                       new Action(() =>
                                       {
                                           // Errors while disposing are ignored so the window
                                           // still closes.
                                           try
                                           {
                                               ((SevenZipExtractor)sender).Dispose();
                                           }
                                           catch (Exception) { }
                                           this.Close();
                                       }),
                                       DispatcherPriority.Background);
        }

        private void sze_Extracting(object sender, ProgressEventArgs e)
        {
            Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            pb.Value = e.PercentDone;
                            if (Properties.Settings.Default.TaskbarDisplayEnabled)
                            {
                                try
                                {
                                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                                    // PercentDone runs from 0 to 100 for the bar, while the
                                    // taskbar takes 0 to 1: 45 percent becomes 0.45.
                                    TaskbarItemInfo.ProgressValue = e.PercentDone / 100.0;
                                }
                                catch (Exception) { }
                            }
                        }),
                        DispatcherPriority.Background);
        }

        public bool HasPassword(string path)
        {
            bool res= false;
            return res;
        }
    }
}
