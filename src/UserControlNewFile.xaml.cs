/*
 * Creates a file in a target folder by copying a template from the directory returned by
 * cHelperFiles.GetTemplatesDir, and can also copy files into that directory as new templates. Init
 * fills NewFileCollection with the template files sorted by extension, leaves out files of type
 * "2do", and binds the list. Selecting a template puts its name in the name box. The two OK
 * buttons call CloneFile, which checks the name, the folder and any clash, then copies on a
 * background task. The messages and the response event from that task are sent back to the UI
 * thread through Dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for UserControlNewFile.xaml
    /// </summary>
    public partial class UserControlNewFile : UserControl
    {


        string folder;
        /// <summary>
        /// When result is true, createdFile is the new file's path; when false, it is the templates
        /// directory (Edit) or an empty string (Close).
        /// </summary>
        public delegate void PopupResponse(bool result, string createdFile);

        public event PopupResponse response;

        /// <summary>
        /// Filled only by Init and bound through its default collection view.
        /// </summary>
        public ObservableCollection<FileData> NewFileCollection;


        public UserControlNewFile()
        {
            NewFileCollection = new ObservableCollection<FileData>();
            InitializeComponent();
        }


        public void Init(string _folder)
        {
            folder = _folder;
            txtNewFileFilename.Text = "";

            string templatefolder = cHelperFiles.GetTemplatesDir();

            var list = new Alphaleonis.Win32.Filesystem.DirectoryInfo(templatefolder);

            // ContinueOnException lets enumeration go on past entries that raise errors, and
            // ordering by extension groups templates by type.
            var abc = list.EnumerateFiles("*", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.ContinueOnException).OrderBy(p => p.Extension).ToArray();


            // Cleared before refilling so that repeated Init calls do not duplicate entries.
            NewFileCollection.Clear();

            foreach (Alphaleonis.Win32.Filesystem.FileInfo file in abc)
            {
                FileData fileData = new FileData(file);


                // exclude 2do templates
                if (fileData.FileType == "2do")
                    continue;

                NewFileCollection.Add(fileData);
            }

            NewFilesList.ItemsSource = CollectionViewSource.GetDefaultView(NewFileCollection);
            NewFilesList.Focus();

        }


        private void btnNewFileEdit_Click(object sender, RoutedEventArgs e)
        {
            // Reports false with the templates directory path, which sets Edit apart from Close
            // and its empty string.
            response(false, cHelperFiles.GetTemplatesDir());
        }

        private void btnNewFileHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.filetool.example/help/newfile.html");
            }
            catch
            {

            }
        }

        private void btnNewFileClose_Click(object sender, RoutedEventArgs e)
        {
            response(false, "");
        }

        private void NewFilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = NewFilesList.SelectedItem;

            if (item == null)
                return;
            FileData fs = (FileData)item;

            
            // CloneFile later appends the template's own extension to whatever the box holds.
            string newsfile = fs.FileName;

            txtNewFileFilename.Text = newsfile;
        }

      

        private void NewFilesList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Selecting the whole name after a click lets typing replace it.
            txtNewFileFilename.SelectAll();
            txtNewFileFilename.Focus();
        }

        private void PopupNewFileBtnOK_Click(object sender, RoutedEventArgs e)
        {
            CloneFile();
        }


        private void PopupNewFileBtnOK2_Click(object sender, RoutedEventArgs e)
        {
            CloneFile(true);
        }

        /// <summary>
        /// When bOpen is true (the second OK button), the new file is also opened with its default
        /// program after the copy.
        /// </summary>
        private void CloneFile(bool bOpen = false)
        {
            if (cHelperFiles.ContainsInvalidFilenameCharacters(txtNewFileFilename.Text))
            {
                // show error message  contains invalid char(s)
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_NameHasInvalidCharacters"));
                return;
            }

            // If cHelperFiles.Check returns false for the target folder, this method stops without
            // showing a message of its own.
            if (!cHelperFiles.Check(folder))
                return;

            object item = NewFilesList.SelectedItem;

            if (item == null)
                return;

            FileData fs = (FileData)item;

            string oldfile = fs.FullPath;

            string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(oldfile);

            // For example, template report.docx and name Q3 give folder\Q3.docx.
            string newfile = Alphaleonis.Win32.Filesystem.Path.Combine(folder, txtNewFileFilename.Text + ext);


            // If the template file no longer exists, nothing happens and no message is shown.
            if (Alphaleonis.Win32.Filesystem.File.Exists(oldfile))
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(newfile))
                {
                    // show error message
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_NewFileExists"));
                    txtNewFileFilename.Focus();
                    return;
                }

                // Checks for a folder with the same name, since a file cannot be copied over a
                // directory.
                if (Alphaleonis.Win32.Filesystem.Directory.Exists(newfile))
                {
                    // show error message
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_NewFileFolderExists"));
                    txtNewFileFilename.Focus();
                    return;
                }


                // Copy the file
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Because overwrite is off, a file that appears between the checks and the
                        // copy makes Copy throw, which shows its message instead of replacing the
                        // file.
                        Alphaleonis.Win32.Filesystem.File.Copy(oldfile, newfile, false);  // copy file, no overwrite
                                                                                           // Update date for file 


                        Alphaleonis.Win32.Filesystem.File.SetCreationTime(newfile, DateTime.Now);
                        // Both the creation time and the last write time of the copy are set to
                        // the current time.
                        Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(newfile, DateTime.Now);


                        Thread.Sleep(100);

                        // The message and the event must run on the UI thread, so they are queued
                        // there. BeginInvoke does not wait, so the file may be opened before the
                        // host handles response.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // display success message 
                            MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_NewFileCreated"), "");
                            response(true,  newfile);

                        }));

                        // Open File
                        try
                        {
                            // Opening runs on the background thread, and a failure to open is
                            // ignored, so the copy still counts as created.
                            if (bOpen)
                                Process.Start(newfile);
                        }
                        catch
                        {

                        }
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The exception text is shown with its trailing line breaks removed.
                            string s = ex.Message.ToString().TrimEnd('\r', '\n');
                            MyEventAggregator.TwoMessages(false, "", s);
                        }));
                    }
                });


            }

        }

        /// <summary>
        /// Accepts a FileData or a path string. A path that fails IsPathValidAndReport, or an
        /// argument of any other type, ends the call with no copy. No response is raised, and the
        /// template list changes only on the next Init.
        /// </summary>
        public void NewFileCreateTemplate(object o)
        {
            if (o == null)
                return;

            //  may be either FileData or filepath
            FileData file = null;

            if (o is FileData)
                file = (FileData)o;
            else if (o is string)
            {
                if (cHelperFiles.IsPathValidAndReport((string)o))
                    file = new FileData(new Alphaleonis.Win32.Filesystem.FileInfo((string)o));
                else return;
            }

            if (file == null)
                return;



            string templatefolder = cHelperFiles.GetTemplatesDir();
            // The template keeps the source file's name and extension, so C:\x\a.txt becomes
            // templates\a.txt.
            string destinationFile = Alphaleonis.Win32.Filesystem.Path.Combine(templatefolder, file.FSI.Name);

            if (Alphaleonis.Win32.Filesystem.File.Exists(destinationFile))
            {
                // show error message
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_TemplateExists"));
          
                return;
            }




            Task.Factory.StartNew(() =>
            {
                try
                {
                    // With overwrite off, a clash that arises after the Exists check ends in the
                    // catch block, which shows the error on the UI thread.
                    Alphaleonis.Win32.Filesystem.File.Copy(file.FullPath, destinationFile, false);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // display success message 
                        MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_TemplateCreated"), "");


                    }));


                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string s = ex.Message.ToString().TrimEnd('\r', '\n');
                        MyEventAggregator.TwoMessages(false, "", s);
                    }));
                }
            });
        }
    }
}
