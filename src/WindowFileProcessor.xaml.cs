/*
 * Hosts a file-processing window that hides instead of closing, so the same instance can be shown
 * again. Once the window is really closed, it deletes Magick* files from the processor's cache
 * folder.
 */
using System;
using System.IO;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowFileProcessor.xaml
    /// </summary>
    public partial class WindowFileProcessor : Window
    {
   

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WindowFileProcessor(Window owner)
        {
            this.Owner = owner;
            InitializeComponent();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // prevent the window from being closed
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(delegate { Hide(); return null; }),
                   null);
            // Cancelling keeps the window alive; the Hide queued at Background priority runs after
            // this closing event finishes.
            e.Cancel = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Clean up stuff
                string dir = myFileProcessor.CacheDir;
                string filespec = "Magick*";
                // Only top-level files in the cache folder whose names start with Magick are
                // matched. One exception, such as a locked file, ends the loop and leaves the
                // remaining files.
                string[] files2 = Directory.GetFiles(dir, filespec);
                foreach (var f in files2)
                {
                    File.Delete(f);

                }
            }
            catch { }
        }
    }
}
