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
        /// destination and starts the queue. After a move the clipboard is emptied, as the files
        /// no longer stand where it points.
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

            if (operation == "move")
            {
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
}
