/*
 * Handles the main window's startup and its command bindings. On load, it finishes the splash
 * screen and brings the window to the front. It then runs the first-start licence and setup steps,
 * counts the run and reacts to a changed program version, all through the stored settings. Copy
 * and move commands queue the selected files of one file panel to the other panel's path on the
 * batch worker and then start it. Clipboard, rename, new-item, command-prompt and paste commands
 * act on the list box used last.
 */
using Melratra.Properties;
using Reactive.EventAggregator;
using System;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Melratra
{
    public partial class MainWindow : Window
    {
        async void WindowLoaded(object sender, EventArgs e)
        {
            WindowLoaded();
            await Task.Delay(180);
            App.splashScreen.LoadComplete();
            await Task.Delay(250);
            thiswindow.Activate();
            // Turning Topmost on and then off raises the window above others without leaving it
            // pinned on top.
            thiswindow.Topmost = true;
            thiswindow.Topmost = false;

            // Until acceptance is recorded, every start repeats this block; UWP builds skip the
            // dialog and are marked accepted directly.
            if (!Settings.Default.LicenseAccepted)
            {
                if (!Settings.Default.IsUWP)
                {
                    LicenseDialogOpen();
                    // A refused licence shuts the program down; nothing is set up or marked accepted.
                    if (!Settings.Default.LicenseAccepted) return;
                }

                // The settings location and templates directory are prepared before the flag is
                // set, so a start that returns early repeats them next time.
                cHelperFiles.SetupSettingsLocation();
                cHelperFiles.SetupTemplatesDir();
                Settings.Default.LicenseAccepted = true;
            }

            if (Settings.Default.IsUWP)
            {
                // Only UWP builds without Pro show the Get Pro button; every other build hides it.
                if (Settings.Default.IsPro)
                    BtnGetPro.Visibility = Visibility.Collapsed;
                else
                    BtnGetPro.Visibility = Visibility.Visible;
            }
            else
                BtnGetPro.Visibility = Visibility.Collapsed;

            Settings.Default.NumberOfRuns++;

            // New Version
            Assembly myAssembly = Assembly.GetEntryAssembly();
            string newVersion = myAssembly.GetName().Version.ToString();
            // A stored version that differs from the entry assembly's version is either an update
            // or a first run; the block below handles only the case where a version was stored
            // before.
            if (Settings.Default.ProgramVersion != newVersion)
            {
                if (Settings.Default.ProgramVersion != string.Empty)
                {
                    // After an update, the taskbar display and history panel are switched back on,
                    // and the change log is shown before the status message.
                    Settings.Default.TaskbarDisplayEnabled = true;
                    Settings.Default.ShowHistoryPanel = true;
                    _ = MessageBox.Show(cHelper.LoadChangesLog(), "Updated", MessageBoxButton.OK);
                    ProgramStartTime = DateTime.Now;
                    MyEventAggregator.TwoMessages(true, "Program updated. Press Ctrl+F1 to see changes.", "");
                }
                // The new version is stored in both cases, so the change log appears once per new
                // version.
                Settings.Default.ProgramVersion = newVersion;
            }
        }

        private async void WindowStateChanged(object sender, EventArgs e)
        {
            AdornDialogRemove();

            // Reopens the columns popup if it was open before the state change.
            if (PopupColumnsWasOpen)
                PopupColumns.IsOpen = true;

            await WindowRestored();
        }

        async void DropListShow(object sender, RoutedEventArgs e)
        {
            DropListShow();
        }

        async void ActionClipboardFilesCopyClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy passes false here and cut passes true below; that flag is the only difference
            // between the two handlers.
            ClipboardFilesAdd(SelectionToStringCollection(LastUsedFFControlLB), false);
        }

        async void ActionClipboardFilesCutClick(object sender, ExecutedRoutedEventArgs e)
        {
            ClipboardFilesAdd(SelectionToStringCollection(LastUsedFFControlLB), true);
        }

        async void ActionCopyFilesClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Files selected in the first panel are queued against the second panel's path, and
            // the worker starts only after AddFiles completes.
            await MyTaskmasterControl.BatchWorker.AddFiles(SelectionToStringCollection(myFFControl1.myFFListBox), mPathBinder2.Item1, "copy");
            MyTaskmasterControl.BatchWorker.Run();
        }

        async void ActionMoveFilesClick(object sender, ExecutedRoutedEventArgs e)
        {
            await MyTaskmasterControl.BatchWorker.AddFiles(SelectionToStringCollection(myFFControl1.myFFListBox), mPathBinder2.Item1, "move");
            MyTaskmasterControl.BatchWorker.Run();
        }

        async void ActionCopyFiles2Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors the first-panel handlers: the second panel's selection goes to the first
            // panel's path.
            await MyTaskmasterControl.BatchWorker.AddFiles(SelectionToStringCollection(myFFControl2.myFFListBox), mPathBinder1.Item1, "copy");
            MyTaskmasterControl.BatchWorker.Run();
        }

        async void ActionMoveFiles2Click(object sender, ExecutedRoutedEventArgs e)
        {
            await MyTaskmasterControl.BatchWorker.AddFiles(SelectionToStringCollection(myFFControl2.myFFListBox), mPathBinder1.Item1, "move");
            MyTaskmasterControl.BatchWorker.Run();
        }

        async void ActionToDoOpen(object sender, ExecutedRoutedEventArgs e)
        {
            PopupToDoOpen(LastUsedFFControlLB);
        }

        async void ActionNewFileOpen(object sender, ExecutedRoutedEventArgs e)
        {
            PopupNewFileOpen(LastUsedFFControlLB);
        }

        async void ActionNewFolderOpen(object sender, ExecutedRoutedEventArgs e)
        {
            PopupNewFolderOpen(LastUsedFFControlLB);
        }

        async void ActionRenameClick(object sender, ExecutedRoutedEventArgs e)
        {
            ListBox ffListBox = LastUsedFFControlLB;

            // With no selection nothing happens; otherwise only the container of the first
            // selected item is passed to the rename popup.
            if (ffListBox.SelectedItems.Count > 0)
            {
                DependencyObject selectedListBoxItem = ffListBox.ItemContainerGenerator.ContainerFromItem(ffListBox.SelectedItems[0]);

                PopupRenameOpen(selectedListBoxItem);
            }
        }

        async void ActionCMDOpen(object sender, ExecutedRoutedEventArgs e)
        {
            CMDOpen(LastUsedFFControlLB);
        }

        async void PasteClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Pastes into the current path of the file panel that owns the last-used list box.
            ShellContextMenuPasteRun(cHelper.GetFFControlFromLB(LastUsedFFControlLB).mPath.Item1);
        }
    }

}
