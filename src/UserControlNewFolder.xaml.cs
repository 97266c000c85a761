/*
 * A dialog that creates a subfolder under a given parent folder and reports the outcome through
 * the response event. Init must run first: it stores the parent folder and the current selection,
 * and shows the "create with content" option only when something is selected. The buttons and the
 * Return key handler all go through NewFolderCreate, which checks the typed name and shows its own
 * error messages. After a successful create, the caller gets (true, "") when done, (true, path)
 * when the new folder should be opened, or (false, "") when the dialog is closed.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public partial class UserControlNewFolder : UserControl
    {
        /// <summary>
        /// Folder in which the new folder is made; set by Init.
        /// </summary>
        private string parentFolder;
        /// <summary>
        /// Paths to move into the new folder. Init replaces this with the caller's collection.
        /// </summary>
        private StringCollection selectedItems;

        public UserControlNewFolder()
        {
            // Starts as an empty collection so the field is non-null even before Init is called.
            selectedItems = new StringCollection();
            InitializeComponent();
        }

        /// <summary>
        /// The result is true once a folder was created. The action is either a folder path to open
        /// or an empty string.
        /// </summary>
        public delegate void PopupResponse(bool result, string action);

        public event PopupResponse response;

        public void Init(string _parentFolder, StringCollection _selectedItems)
        {
            parentFolder = _parentFolder;
            selectedItems = _selectedItems;
            // An empty selection hides the button, which also turns off the Shift+Return shortcut
            // in the key handler.
            if (_selectedItems.Count > 0)
                btnNewFolderCreateWithContent.Visibility = Visibility.Visible;
            else
                btnNewFolderCreateWithContent.Visibility = Visibility.Collapsed;
            SelectText();
        }

        /// <summary>
        /// Selecting the whole text before focusing means the first keystroke replaces any existing
        /// name.
        /// </summary>
        private void SelectText()
        {
            NewFolderTextbox.SelectAll();
            NewFolderTextbox.Focus();
        }

        /// <summary>
        /// Returns true only after the directory is actually created. The checks run in this order:
        /// empty name, invalid characters, the parent-folder check, and an existing target. Each
        /// failure except the parent check shows a message and returns false.
        /// </summary>
        private bool NewFolderCreate()
        {
            if (NewFolderTextbox.Text == "")
            {
                string message = (string)Application.Current.FindResource("MSG_F_CreateFolderErrorNameEmpty");

                MyEventAggregator.TwoMessages(false, "", message);
                return false;
            }
            if (cHelperFiles.ContainsInvalidFilenameCharacters(NewFolderTextbox.Text))
            {
                string message = (string)Application.Current.FindResource("MSG_F_NameHasInvalidCharacters");

                MyEventAggregator.TwoMessages(false, "", message);
                return false;
            }

            // Stops here with no message of its own if the parent folder fails the helper's check.
            if (!cHelperFiles.Check(parentFolder)) return false;
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(Path.Combine(parentFolder, NewFolderTextbox.Text)))
            {
                try
                {
                    string newFolder = Alphaleonis.Win32.Filesystem.Path.Combine(parentFolder, NewFolderTextbox.Text);
                    // Any failure to create the directory is caught below and shown as a generic
                    // error.
                    Directory.CreateDirectory(newFolder);
                    return true;
                }
                catch
                {
                    string message = (string)Application.Current.FindResource("MSG_F_CreateFolderError");

                    MyEventAggregator.TwoMessages(false, "", message);
                    return false;
                }
            }
            else
            {
                string message = (string)Application.Current.FindResource("MSG_F_CreateFolderErrorAlreadyExists");

                MyEventAggregator.TwoMessages(false, "", message);
                return false;
            }
        }

        /// <summary>
        /// Shares the plain-create path with the Create button, so the caller is told (true, "").
        /// </summary>
        private void NewFolderEnterPressed()
        {
            if (NewFolderCreate())
                response(true, "");
        }

        /// <summary>
        /// The caller receives the full path, for example C:\p plus "New" gives C:\p\New, so it can
        /// open that folder.
        /// </summary>
        private void NewFolderCreateAndOpen()
        {
            if (NewFolderCreate())
                response(true, Path.Combine(parentFolder, NewFolderTextbox.Text));
        }

        private void NewFolderCreateFromSelection()
        {
            if (!NewFolderCreate()) return;

            string destFolder = Path.Combine(parentFolder, NewFolderTextbox.Text);

            // The items are moved only after the folder exists, so the destination is always
            // present.
            Move(selectedItems, destFolder);
            response(true, "");
        }


        private void btnNewFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            if (NewFolderCreate())
                response(true, "");
        }

        private void btnNewFolderCreateAndOpen_Click(object sender, RoutedEventArgs e)
        {
            NewFolderCreateAndOpen();
        }

        private void btnNewFolderCreateFromSelection_Click(object sender, RoutedEventArgs e)
        {
            NewFolderCreateFromSelection();
        }

        private void btnNewFolderClose_Click(object sender, RoutedEventArgs e)
        {
            response(false, "");
        }

        /// <summary>
        /// Plain Return creates the folder. Ctrl+Return also opens it, and Shift+Return moves the
        /// selection into it. Ctrl is checked first, so Ctrl+Shift+Return opens.
        /// </summary>
        private void btnNewFolderTextbox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                NewFolderCreateAndOpen();
            }
            else if ((Keyboard.IsKeyDown(Key.LeftShift) ||
                      Keyboard.IsKeyDown(Key.RightShift)) && btnNewFolderCreateWithContent.Visibility == Visibility.Visible)
            {
                NewFolderCreateFromSelection();
            }
            else
                NewFolderEnterPressed();
        }

        /// <summary>
        /// Each item keeps its name under the destination, so C:\p\a.txt moved into C:\p\New
        /// becomes C:\p\New\a.txt. Existing targets are replaced. Paths that are neither a file nor
        /// a directory are skipped without a message.
        /// </summary>
        private void Move(StringCollection items, string destination)
        {
            foreach (string item in items)
            {
                try
                {
                    if (Alphaleonis.Win32.Filesystem.File.Exists(item))
                        Alphaleonis.Win32.Filesystem.File.Move(item, Path.Combine(destination, Path.GetFileName(item)), Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting);
                    else if (Alphaleonis.Win32.Filesystem.Directory.Exists(item))
                        Alphaleonis.Win32.Filesystem.Directory.Move(item, Path.Combine(destination, Path.GetFileName(item)), Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting);
                }
                catch (Exception ex)
                {
                    // A failure on one item is reported and the loop goes on with the remaining
                    // items.
                    MyEventAggregator.TwoMessages(false, "", ex.ToString());
                }

            }
        }
    }
}
