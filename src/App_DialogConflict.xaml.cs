/*
 * Shows a modal dialog for a file copy conflict and records the user's choice as a lowercase
 * keyword in the public Response field. The caller must first call SetSourceAndDestination and get
 * true back, then call ShowData to fill the path, name, date and size cells before showing the
 * window. Each button click sets Response and then DialogResult, which closes the dialog. ShowData
 * highlights whichever side is newer or larger.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melratra
{
    /// <summary>
    /// Lógica de interacción para DialogConflict.xaml
    /// </summary>
    public partial class DialogConflict : Window
    {
        private Alphaleonis.Win32.Filesystem.FileInfo FileSource;
        private Alphaleonis.Win32.Filesystem.FileInfo FileDestination;
        public string Response;

        public DialogConflict()
        {
            InitializeComponent();
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// Returns false as soon as either path is not an existing file. FileSource is assigned
        /// before the destination is checked, so a false result can still leave FileSource set.
        /// </summary>
        public Boolean SetSourceAndDestination(string src, string dest)
        {
            if (Alphaleonis.Win32.Filesystem.File.Exists(src)) FileSource = new Alphaleonis.Win32.Filesystem.FileInfo(src); else return false;
            if (Alphaleonis.Win32.Filesystem.File.Exists(dest)) FileDestination = new Alphaleonis.Win32.Filesystem.FileInfo(dest); else return false;
            return true;
        }

        public void ShowData()
        {
            // Green marks the source cell when the source is newer or larger. The eight-digit
            // value is ARGB, so the red used for the destination cell is partly transparent.
            var brushGreen = (SolidColorBrush)new BrushConverter().ConvertFrom("#6CC655");
            var brushRed = (SolidColorBrush)new BrushConverter().ConvertFrom("#88cd5b4d");

            //PATH
            Path1.Text = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(FileSource.FullName) + "\\";
            Path2.Text = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(FileDestination.FullName) + "\\";

            //FILENAME
            string FileName1 = Alphaleonis.Win32.Filesystem.Path.GetFileName(FileSource.FullName);
            string FileName2 = Alphaleonis.Win32.Filesystem.Path.GetFileName(FileDestination.FullName);

            File1.Text = FileName2;
            Grid.SetRowSpan(File1, 2);

            //File dates
            string date1 = FileSource.LastWriteTime.ToString();
            string date2 = FileDestination.LastWriteTime.ToString();
            Date1.Text = date1;
            Date2.Text = date2;

            // Compares the formatted text, not the DateTime values. Times that differ by less than
            // the format shows, such as two writes in the same second, count as equal and become
            // one cell spanning both rows.
            if (date1 == date2)
            {
                Grid.SetRowSpan(Date1, 2);
                Date2.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Only a strictly newer source turns Date1 green; every other unequal case turns
                // Date2 red.
                if (FileSource.LastWriteTime > FileDestination.LastWriteTime)
                    Date1.Background = brushGreen;
                else
                    Date2.Background = brushRed;
            }


            //File sizes
            string size1 = FileSource.Length.ToString() + " B";
            string size2 = FileDestination.Length.ToString() + " B";
            Size1.Text = size1;
            Size2.Text = size2;

            // Both strings carry the same suffix, so this matches numeric equality. For example,
            // with a source of 1024 B and a destination of 2048 B, the else branch runs and Size2
            // turns red.
            if (size1 == size2)
            {
                Grid.SetRowSpan(Size1, 2);
                Size2.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (FileSource.Length > FileDestination.Length)
                    Size1.Background = brushGreen;
                else
                    Size2.Background = brushRed;
            }
        }

        /// <summary>
        /// Any failure reading either file sets Response to "error" and DialogResult to false, then
        /// returns false, so an error reads the same as "not newer".
        /// </summary>
        private bool IsNewer(string sourceFile, string destFile)
        {
            try
            {
                Alphaleonis.Win32.Filesystem.FileInfo source = new Alphaleonis.Win32.Filesystem.FileInfo(sourceFile);
                Alphaleonis.Win32.Filesystem.FileInfo dest = new Alphaleonis.Win32.Filesystem.FileInfo(destFile);
                if (source.LastWriteTime > dest.LastWriteTime)
                    return true;
                else
                    return false;
            } catch (Exception) { Response = "error"; DialogResult = false; }
            return false;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // e.Source is the element that raised the routed Click, so this one handler can serve
            // every button and tell them apart by Name.
            FrameworkElement target = e.Source as FrameworkElement;
            string name = target.Name;
            switch (name)
            {
                case "BtnOverwrite":
                    Response = "overwrite";
                    break;
                case "BtnOverwriteAll":
                    Response = "overwriteall";
                    break;
                case "BtnOverwriteAllOlder":
                    Response = "updateall";
                    break;
                case "BtnSkip":
                    Response = "skip";
                    break;
                case "BtnSkipAll":
                    Response = "skipall";
                    break;
                case "BtnRename":
                    Response = "rename";
                    break;
                case "BtnRenameAll":
                    Response = "renameall";
                    break;
                case "BtnCancel":
                    Response = "cancel";
                    break;
                // An unknown name closes the dialog with false and leaves Response unchanged.
                default:
                    DialogResult = false;
                    return;
            }
            // Reached only after one of the named cases has set Response.
            DialogResult = true;
        }

    }
}
