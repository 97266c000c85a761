using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Pastes the files on the Windows clipboard through the window's copy/move queue, the same
    /// queue the pane commands fill.
    /// </summary>
    public static class FileOperationsManager
    {
        /// <summary>
        /// Queues the clipboard's file list to be copied or moved ("copy" or "move") into
        /// destination and starts the queue. The clipboard is then emptied, as its files are in the
        /// queue now, so only files that reach it later are offered to paste again.
        /// </summary>
        public static async Task DoClipboardPasteFilesOperation(string destination, string operation)
        {
            MainWindow window = Application.Current.MainWindow as MainWindow;
            if (window == null) return;

            StringCollection files;
            try
            {
                files = Clipboard.GetFileDropList();
            }
            catch (System.Exception)
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShellPasteFilesError"));
                return;
            }
            if (files == null || files.Count == 0) return;

            cList queue = window.MyTaskmasterControl.BatchWorker;
            await queue.AddFiles(files, destination, operation);
            queue.Run();

            try
            {
                Clipboard.Clear();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
