/*
 * Builds a context toolbar for a selection of file-system items. The constructor tells each button
 * which item kinds it is tied to. Init, called for each selection, stores the selection and sets
 * every button's visibility from the kind. For a single file it then chooses between run and open
 * buttons by extension, resolving shortcuts to check for an executable target, and shows extract
 * for archive extensions. Group panels are decided last, from whether any of their buttons ended
 * up visible, so the order of steps in Init matters. Clear drops the stored selection and sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for ContextMenuUserControl.xaml
    /// </summary>
    public partial class ContextMenuUserControl : UserControl
    {
        /// <summary>
        /// Holds the paths of the selected items. Init replaces it with the list it is given, and
        /// Clear sets it to null.
        /// </summary>
        public List<string> Shellitems;
        /// <summary>
        /// Holds the kind of the current selection as passed to Init. Clear leaves it unchanged.
        /// </summary>
        private FileItemType ShellitemsIsFolder;
        /// <summary>
        /// Holds the sender object Init received. Clear resets it to null.
        /// </summary>
        public object ShellSender;
        public ContextMenuUserControl()
        {
            // Starts with an empty list and the UNKNOWN kind, so the fields are set before the
            // first Init.
            Shellitems = new List<string>();
            ShellitemsIsFolder = FileItemType.UNKNOWN;
            InitializeComponent();

            // Each list names the item kinds a button is tied to, and Init passes the selection's
            // kind to every button's UpdateVisibility. TOpenExe, TOpenExeAdmin, TOpenExeParam and
            // TExtract get no list here; for a file, Init sets them directly.
            TNewFolder.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_ACTIVE, FileItemType.FOLDER_FLB };
            TNewFile.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_ACTIVE };
            TNewToDo.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_ACTIVE };
            TNewTemplate.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE };
            TNewZip.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, FileItemType.FOLDER_FLB };

            TEditCut.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, FileItemType.FOLDER_FLB };
            TEditCopy.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, FileItemType.FOLDER_FLB };
            TEditCopyPath.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.FOLDER_FLB };
            TEditPaste.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_ACTIVE, FileItemType.FOLDER_FLB, FileItemType.FOLDER_PATH, FileItemType.Drive };

            TRename.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF };
            TRenameExpression.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.MIXED };

            TConvert.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.MIXED };
            TDuplicate.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE };
            TDelete.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, FileItemType.FOLDER_FLB };

            TOpenLeft.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.Drive };
            TOpenRight.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.Drive };
            TOpenInNewTab.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.Drive };
            TOpenPreview.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE };
            TOpenFile.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE };
            TOpenFileWith.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FILE };
            TOpenFolder.SupportedFileItemTypes = new List<FileItemType>() { FileItemType.FOLDER_ACTIVE, FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.Drive };
        }

        /// <summary>
        /// Precondition: items must not be null, because its Count is read at once. For kind FILE,
        /// only the first path is inspected. Calling Init again for a new selection re-derives
        /// every visibility set here.
        /// </summary>
        public void Init(object sender, List<string> items, FileItemType FIT)
        {
            Shellitems = items;
            ShellitemsIsFolder = FIT;
            ShellSender = sender;
            TCount.Text = items.Count.ToString();
            TNewFile.UpdateVisibility(FIT);
            TNewFolder.UpdateVisibility(FIT);
            TNewToDo.UpdateVisibility(FIT);
            TNewTemplate.UpdateVisibility(FIT);
            TNewZip.UpdateVisibility(FIT);
            TEditCut.UpdateVisibility(FIT);
            TEditCopy.UpdateVisibility(FIT);
            TEditCopyPath.UpdateVisibility(FIT);
            TEditPaste.UpdateVisibility(FIT);
            TRename.UpdateVisibility(FIT);
            TRenameExpression.UpdateVisibility(FIT);
            TConvert.UpdateVisibility(FIT);
            TDuplicate.UpdateVisibility(FIT);
            TDelete.UpdateVisibility(FIT);
            TOpenFile.UpdateVisibility(FIT);
            TOpenFileWith.UpdateVisibility(FIT);
            TOpenFolder.UpdateVisibility(FIT);
            TOpenInNewTab.UpdateVisibility(FIT);
            TOpenPreview.UpdateVisibility(FIT);
            TOpenExe.UpdateVisibility(FIT);
            TOpenExeAdmin.UpdateVisibility(FIT);
            TOpenExeParam.UpdateVisibility(FIT);
            // Extract is hidden here and is shown again below only for a file whose extension is a
            // supported archive.
            TExtract.Visibility = Visibility.Collapsed; // default
            // The left and right targets are offered only while the second-panel setting is on.
            // Otherwise they are hidden whatever the kind.
            if (Melratra.Properties.Settings.Default.SecondPanelVisible)
            {
                TOpenLeft.UpdateVisibility(FIT);
                TOpenRight.UpdateVisibility(FIT);
            }
            else
            {
                TOpenLeft.Visibility = Visibility.Collapsed;
                TOpenRight.Visibility = Visibility.Collapsed;
            }
            // The count and its separator appear for any selection other than exactly one item,
            // including an empty list.
            if (Shellitems.Count == 1)
            {
                TCountLine.Visibility = Visibility.Collapsed;
                TCount.Visibility = Visibility.Collapsed;
            }
            else
            {
                TCountLine.Visibility = Visibility.Visible;
                TCount.Visibility = Visibility.Visible;
            }

            // Only a file selection separates executables from other files. For example, setup.exe
            // shows the three run buttons and hides open and open-with, while notes.txt does the
            // reverse.
            if (FIT == FileItemType.FILE)
            {
                string ext;

                try
                {
                    // An empty items list also lands in the catch, because indexing it throws
                    // inside the try.
                    ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(Shellitems[0]);
                }
                catch
                {
                    // An unparsable path is reported and counts as a file with no extension, so
                    // TOpenFolder, TNewZip and the group panels below are still set for this menu.
                    MyEventAggregator.TwoMessages(false, "", "Invalid Filename");
                    ext = "";
                }

                // Becomes true only for a .lnk whose target path ends in .exe. A shortcut to
                // anything else is handled like an ordinary file.
                bool isLnk = false;
                if (ext.Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // Any failure while reading the shortcut is swallowed, which leaves isLnk
                        // false so the file gets the ordinary open buttons.
                        using (ShellLink link = new ShellLink(Shellitems[0]))
                        {
                            if (!string.IsNullOrWhiteSpace(link.TargetPath))
                            {
                                isLnk = Alphaleonis.Win32.Filesystem.Path.GetExtension(link.TargetPath).Equals(".exe", StringComparison.InvariantCultureIgnoreCase);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                if (ext.Equals(".exe", StringComparison.InvariantCultureIgnoreCase)
                    || ext.Equals(".bat", StringComparison.InvariantCultureIgnoreCase)
                    || isLnk)
                {
                    TOpenExe.Visibility = Visibility.Visible;
                    TOpenExeAdmin.Visibility = Visibility.Visible;
                    TOpenExeParam.Visibility = Visibility.Visible;
                    TOpenFile.Visibility = Visibility.Collapsed;
                    TOpenFileWith.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TOpenExe.Visibility = Visibility.Collapsed;
                    TOpenExeAdmin.Visibility = Visibility.Collapsed;
                    TOpenExeParam.Visibility = Visibility.Collapsed;
                    TOpenFile.Visibility = Visibility.Visible;
                    TOpenFileWith.Visibility = Visibility.Visible;
                }
                // The comparison ignores case, so an upper-case extension matches a lower-case
                // entry in ArchivesSupported.
                if (cHelperFiles.ArchivesSupported.Any(s => s.Equals(ext, StringComparison.InvariantCultureIgnoreCase)))
                {
                    TExtract.Visibility = Visibility.Visible;
                }
            }
            // Repeats the earlier TOpenFolder call. TNewZip is then collapsed for every kind,
            // overriding its UpdateVisibility result from above.
            TOpenFolder.UpdateVisibility(FIT);
            TNewZip.Visibility = Visibility.Collapsed;

            // Panels are decided only after all buttons, so they reflect the buttons' final
            // visibility. A group whose buttons are all hidden is collapsed rather than shown
            // empty.
            int a0 = HasChildren(PanelEditSP) ? 0 : 2;
            if (a0 == 0) PanelEdit.Visibility = Visibility.Visible;
            else PanelEdit.Visibility = Visibility.Collapsed;

            int dx = HasChildren(PanelClipboardSP) ? 0 : 2;
            if (dx == 0) PanelClipboard.Visibility = Visibility.Visible; else PanelClipboard.Visibility = Visibility.Collapsed;

            if (HasChildren(PanelOpenSP)) PanelOpen.Visibility = Visibility.Visible; else PanelOpen.Visibility = Visibility.Collapsed;
            if (HasChildren(PanelCreateSP)) PanelCreate.Visibility = Visibility.Visible; else PanelCreate.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Afterwards Shellitems is null, so Init must run again before the stored list is read.
        /// </summary>
        public void Clear()
        {
            Shellitems = null;
            ShellSender = null;
        }

        private void StackPanel_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Returns true at the first visible direct child. Every child of the panel must be a
        /// SmartToolbarButton, because the cast throws InvalidCastException otherwise.
        /// </summary>
        private bool HasChildren(StackPanel panel)
        {
            int childs = VisualTreeHelper.GetChildrenCount(panel);
            for (int i = 0; i < childs; i++)
            {
                SmartToolbarButton child = (SmartToolbarButton)VisualTreeHelper.GetChild(panel, i);
                if (child.Visibility == Visibility.Visible) return true;
            }
            return false;
        }
    }

}
