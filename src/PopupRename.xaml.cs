/*
 * Implements a rename dialog that edits the name of one file or folder. The caller loads a path
 * with SetFile, which splits it into name and extension boxes, or with SetFolder, which shows a
 * single name box; SelectText then focuses the name. The Rename button and the Return key both
 * lead to PopupRenameEnterPressed, which checks both boxes for invalid characters through
 * cHelperFiles and rebuilds the new path in the same directory. It then renames and raises
 * response(true, newPath) on success, while Close raises response(false, ""). Both raise the event
 * with no subscriber check, so a handler must be attached first.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    public partial class PopupRename : UserControl
    {
        // declare a delegate to be called on completion
        public delegate void PopupResponse(bool result, string newname);
        // // declare an event that callers can subscribe to
        public event PopupResponse response;

        /// <summary>
        /// Full path last loaded by SetFile or SetFolder, and empty until one of them runs.
        /// </summary>
        private string fileToRename;

        public PopupRename()
        {
            fileToRename = "";
            InitializeComponent();
        }

        public void SelectText()
        {
            PopRenameFilename.SelectAll();
            PopRenameFilename.Focus();
        }

        public void SetFile(string file)
        {
            fileToRename = file;
            string filename = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file);
            // GetExtension keeps the leading dot, so "report.txt" gives ".txt", which has length 4
            // and becomes "txt" for the box. A bare "." has length 1 and is left as it is.
            if (extension.Length > 1)
                if (extension.Substring(0, 1) == ".") extension = extension.Substring(1);
            PopRenameFilename.Text = filename;
            PopRenameExtension.Text = extension;
            PopRenameExtension.Visibility = System.Windows.Visibility.Visible;
            PopRenameDot.Visibility = System.Windows.Visibility.Visible;
        }

        public void SetFolder(string folder)
        {
            fileToRename = folder;
            string name = Path.GetFileName(folder);
            PopRenameFilename.Text = name;
            // Hiding the extension box does not clear its text, so whatever SetFile last put there
            // remains and is still validated on rename.
            PopRenameExtension.Visibility = System.Windows.Visibility.Hidden;
            PopRenameDot.Visibility = System.Windows.Visibility.Hidden;
        }

        private void PopRenameRename_Click(object sender, RoutedEventArgs e)
        {
            PopupRenameEnterPressed();
        }

        private void PopRenameClose_Click(object sender, RoutedEventArgs e)
        {
            // Clears the name box before reporting the cancel, so a reused dialog does not show
            // the stale name.
            PopRenameFilename.Text = "";
            response(false, "");
        }

        private void PopupRenameTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            PopupRenameEnterPressed();
        }

        public void PopupRenameEnterPressed()
        {
            // Both boxes are validated before any disk access, and any failure only shows a
            // message and leaves the dialog open.
            if (cHelperFiles.ContainsInvalidFilenameCharacters(PopRenameFilename.Text))
            {
                MyEventAggregator.TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("MSG_F_NameHasInvalidCharacters"));
            }
            else if (cHelperFiles.ContainsInvalidFilenameCharacters(PopRenameExtension.Text))
            {
                MyEventAggregator.TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("MSG_F_NameHasInvalidCharacters"));
            }
            else
            {
                // The branch taken depends on what exists on disk at this moment, not on whether
                // SetFile or SetFolder loaded the path.
                if (File.Exists(fileToRename))
                {
                    string old = fileToRename;
                    string dir = Path.GetDirectoryName(old);
                    string extension = "";
                    // A dot is added only for a non-blank extension, so clearing the box renames
                    // "a.txt" to "a".
                    if (!string.IsNullOrWhiteSpace(PopRenameExtension.Text)) extension = "." + PopRenameExtension.Text;
                    string newFilename = Path.Combine(dir, PopRenameFilename.Text + extension);
                    bool result = cHelperFiles.Rename(old, newFilename);
                    // When the rename reports failure, no response is raised and the dialog stays
                    // as it is.
                    if (result) response(true, newFilename);
                }
                else if (Directory.Exists(fileToRename))
                {
                    string old = fileToRename;
                    string dir = Path.GetDirectoryName(fileToRename);
                    // A null directory part ends the method with neither a message nor a response.
                    if (dir is null) return;
                    string newFilename = Path.Combine(dir, PopRenameFilename.Text);
                    bool result = cHelperFiles.RenameFolder(old, newFilename);
                    if (result) response(true, newFilename);
                }
                else MyEventAggregator.TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("MSG_F_RenameFileError") + " Source does not exist");

            }
        }
    }
}
