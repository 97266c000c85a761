/*
 * A popup that lets the user duplicate a file under a new name. SetFile fills the name and
 * extension boxes from a path, and pressing Return or the button runs EnterPressed, which checks
 * the edited name, rejects a target that already exists in the same folder, and copies the file on
 * a background task. Results are shown through MyEventAggregator messages and the response event.
 * SetFile should run first, since fileToDuplicate starts empty.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public partial class PopupDuplicate : UserControl
    {
        /// <summary>
        /// Raised with true and the new path after a successful copy, or with false and an empty
        /// string when the popup is closed.
        /// </summary>
        public delegate void PopupResponse(bool result, string newname);
        public event PopupResponse response;

        private string fileToDuplicate;

        public PopupDuplicate()
        {
            fileToDuplicate = "";
            InitializeComponent();
        }

        public void SelectText()
        {
            PopDuplicateFilename.SelectAll();
            PopDuplicateFilename.Focus();
        }

        public void SetFile(string file)
        {
            // A path rejected by cHelperFiles.Check is ignored, so the fields keep their earlier
            // values.
            if (!cHelperFiles.Check(file)) return;

            fileToDuplicate = file;

            string fn = Path.GetFileNameWithoutExtension(file);
            string ext = Path.GetExtension(file);
            // Strips the leading dot, so "report.txt" gives "report" and "txt". A one-character
            // extension is left as it is.
            if (ext.Length > 1)
                if (ext.Substring(0, 1) == ".")
                    ext = ext.Substring(1);

            PopDuplicateFilename.Text = fn;
            PopDuplicateExtension.Text = ext;
            PopDuplicateExtension.Visibility = Visibility.Visible;
            PopDuplicateDot.Visibility = Visibility.Visible;
        }

        private void DuplicateBtn_Click(object sender, RoutedEventArgs e)
        {
            EnterPressed();
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Clears the name, then reports that the popup was cancelled.
            PopDuplicateFilename.Text = "";
            response(false, "");
        }
        
        private void Filename_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            EnterPressed();
        }

        public void EnterPressed()
        {
            if (cHelperFiles.ContainsInvalidFilenameCharacters(PopDuplicateFilename.Text))
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_NameHasInvalidCharacters"));
                return;
            }

            if (cHelperFiles.ContainsInvalidFilenameCharacters(PopDuplicateExtension.Text))
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_NameHasInvalidCharacters"));
                return;
            }

            // Copies the path to a local, so the background task keeps the target chosen at this
            // moment.
            string oldfile = fileToDuplicate;
            string dirpath = Path.GetDirectoryName(oldfile);
            string xt = "";
            // A blank or whitespace-only extension adds no dot, so the name "copy" becomes just
            // "copy" in the source folder.
            if (!string.IsNullOrWhiteSpace(PopDuplicateExtension.Text))
                xt = "." + PopDuplicateExtension.Text;
            string newfile = Path.Combine(dirpath, PopDuplicateFilename.Text + xt);

            // Check if name already exists
            if (File.Exists(newfile))
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_DuplicateFileExists"));
                PopDuplicateFilename.Focus();
                return; // new file already exists
            }
            if (Directory.Exists(newfile))
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_DuplicateFolderExists"));
                PopDuplicateFilename.Focus();
                return; // new folder already exists
            }

            // File, copy and add
            if (File.Exists(fileToDuplicate))
            {
                // Do the actual task on background
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Passing false means no overwrite. If a file appears after the checks
                        // above, Copy throws and the catch reports it.
                        File.Copy(oldfile, newfile, false);
                        // Marshals back to the UI thread, because messages and response handlers
                        // work with WPF elements.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_DuplicateOK"), "");
                            response(true, newfile);
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Trims trailing line breaks from the exception text before it is shown.
                        string s = ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' });
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            MyEventAggregator.TwoMessages(false, "", s);
                        }));
                    }
                });
            }
            // Folder, not supported yet
            else if (Directory.Exists(fileToDuplicate))
            {
                // A folder only gets a message here, and response is not raised.
                MyEventAggregator.TwoMessages(false, "", "Not supported yet");
            }

        }
    }
}
