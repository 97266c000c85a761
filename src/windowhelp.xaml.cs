/*
 * Shows a help window that lists keyboard and mouse shortcuts, displays a text obtained from the
 * shell for the user's Pictures folder, and opens several web pages from buttons. The constructor
 * restores the saved window bounds, starts a background task that queries the shell and hands the
 * result back to the UI thread, then builds the XAML tree and hooks Escape to close. Window_Loaded
 * fills the shortcut list with ShortcutPairs rows, and Window_Closing writes the current bounds
 * back to the same setting the constructor read. The remaining handlers react to button clicks and
 * tab selection, and most of them swallow any exception they hit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Jam.Shell;
using Path = System.IO.Path;
using ShellBrowser = Jam.Shell.ShellBrowser;
namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowHelp.xaml
    /// </summary>
    public partial class WindowHelp : Window
    {
        /// <summary>
        /// Path of the current user's My Pictures folder, resolved once per window instance and
        /// opened as a shell folder by the constructor's background task.
        /// </summary>
        string wallpaperpath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WindowHelp()
        {
            // The bounds come from one stored Rect and are set before InitializeComponent, so if
            // the XAML also sets any of these properties, the XAML value is applied later and
            // wins.
            this.Top = Melratra.Properties.Settings.Default.HelpWindowPosition.Top;
            this.Height = Melratra.Properties.Settings.Default.HelpWindowPosition.Height;
            this.Left = Melratra.Properties.Settings.Default.HelpWindowPosition.Left;
            this.Width = Melratra.Properties.Settings.Default.HelpWindowPosition.Width;
            // The shell query runs on the scheduler given by FactorySTA.MyStaFolderSize rather
            // than inline, so a slow lookup does not hold up window creation; no cancellation
            // token is used, so the task always runs to completion.
            Task.Factory.StartNew(() =>
             {
                 // Any failure in the shell lookup is dropped here, which leaves the text box with
                 // whatever content the XAML gives it.
                 try
                 {
                     // The delegate queued below captures only the string, not the browser, so
                     // disposing the browser when this block ends does not affect the later UI
                     // update.
                     using (ShellBrowser sbrw = new ShellBrowser(wallpaperpath))
                     {
                         string wallpaperfolderfullname = sbrw.GetInfoTip();

                         // BeginInvoke queues the update on the window's thread; that thread is
                         // busy running this constructor, so the update cannot run until
                         // InitializeComponent has created FolderSizeFromShell, even if the task
                         // finishes first.
                         this.Dispatcher.BeginInvoke(new Action(() =>
                         {

                             FolderSizeFromShell.Text = wallpaperfolderfullname;
                         }));
                     }
                 }
                 catch { }
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaFolderSize);
            InitializeComponent();
            // PreviewKeyDown tunnels from the window down to the focused element, so the window
            // sees Escape before any child control can handle it.
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            // Other keys are left alone and not marked handled, so they still reach the focused
            // control.
            if (e.Key == Key.Escape) {
                this.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows appear in insertion order; a pair of single spaces serves as a blank spacer
            // row, and a heading is a row whose shortcut column holds a single space.
            List<ShortcutPairs> data = new List<ShortcutPairs>();

            data.Add(new ShortcutPairs("LMB / RMB / MMB", "Left/Right/Middle Mouse Button"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Show program (global shortcut)", "WIN + ALT + O"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("GENERAL", " "));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Close any Popup / Message / Clear Filter", "ESC"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("SELECTION", " "));

            data.Add(new ShortcutPairs(" ", " "));
            
            data.Add(new ShortcutPairs("Window/rectangle selection", "MMB + drag"));
            data.Add(new ShortcutPairs("Multiple file select", "CTRL + LMB"));
            data.Add(new ShortcutPairs("Select files with keyboard (see issues below)", "CTRL + Space Bar"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("NAVIGATION", " "));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Open parent folder", "Backspace"));
            data.Add(new ShortcutPairs("Open previous path", "Alt + LeftArrow (or 4th Mouse Button)"));
            data.Add(new ShortcutPairs("Open next path", "Alt + RightArrow (or 5th Mouse Button)"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("FAVORITES", " "));

            
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Open Favorite / Path / Drive in the second (right) panel", "CTRL + LMB"));
            data.Add(new ShortcutPairs("Open in new tab", "MMB"));
            data.Add(new ShortcutPairs("Add path from second panel to Favorites", "CTRL and Click on +"));
            data.Add(new ShortcutPairs("Delete Favorite Path", "Hover item, click on X that appears"));
            data.Add(new ShortcutPairs("Edit Favorite Path Alias", "Hover item, click on Pen that appears; Does not rename folder"));
            data.Add(new ShortcutPairs("Re-arrange", "Drag Favorites to reorder, even between Fav groups"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("UI ", " "));

            
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Context Menu", "RMB"));
            data.Add(new ShortcutPairs("Windows Context Menu", "SHIFT + RMB"));
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Switch between Column and Path Mode", "` (key under Esc in EN keyboard)"));
            data.Add(new ShortcutPairs("Edit path", "\\ or Alt + D"));
            data.Add(new ShortcutPairs("Open Message Panel", "~ (SHIFT + `)"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Filter Files by letter", "Just press any letter A-Z"));
            data.Add(new ShortcutPairs("Filter File Types by letter", "Press . and type a letter A-Z"));
            data.Add(new ShortcutPairs("Clear Filter", "ESC"));

            // No spacer row is added before this heading, so it follows the Clear Filter row
            // directly.
            data.Add(new ShortcutPairs("NEW...", " "));

            
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("New Folder", "CTRL + SHIFT + N"));
            data.Add(new ShortcutPairs("New File", "CTRL + N"));
            data.Add(new ShortcutPairs("New Note", "ALT + N"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("COPY/MOVE", " "));

            
            data.Add(new ShortcutPairs(" ", " "));
            // An empty shortcut string leaves the second column blank, the same as the
            // single-space rows.
            data.Add(new ShortcutPairs("Hold CTRL and Drag to Copy instead of Move", ""));
            data.Add(new ShortcutPairs("Copy to Clipboard", "CTRL + C"));
            data.Add(new ShortcutPairs("Cut to Clipboard", "CTRL + X"));
            data.Add(new ShortcutPairs("Clipboard Paste (Taskmaster)", "CTRL + V"));
            
            data.Add(new ShortcutPairs("Clipboard Paste (Windows)", "CTRL + SHIFT + V"));
            data.Add(new ShortcutPairs("Copy to other Panel", "ALT + C"));
            data.Add(new ShortcutPairs("Move to other Panel", "ALT + M"));
            data.Add(new ShortcutPairs("Copy Path to Clipboard", "CTRL + Shift + C"));

            
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("OPERATIONS", " "));
            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Open File", "Enter"));
            data.Add(new ShortcutPairs("Preview File", "Space bar"));
            data.Add(new ShortcutPairs("Rename File", "F2"));
            data.Add(new ShortcutPairs("Duplicate File", "CTRL + D"));
            data.Add(new ShortcutPairs("Delete File", "Del"));
            data.Add(new ShortcutPairs("Delete File permanent", "SHIFT + Del"));

            data.Add(new ShortcutPairs("File Info", "CTRL + I"));
            data.Add(new ShortcutPairs("Force Refresh", "F5"));


            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("TABS", " "));


            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("MMB on Path in Favorites or Drive to open in new tab", " "));
            data.Add(new ShortcutPairs("New Tab", "CTRL + T"));
            data.Add(new ShortcutPairs("New Tab from Clipboard Path", "CTRL + SHIFT + T"));
            data.Add(new ShortcutPairs("Close Tab", "CTRL + W"));
            

            data.Add(new ShortcutPairs("Next Tab", "CTRL + Tab"));


            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Search", "CTRL + F or F3"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("PANELS", " "));


            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Mode: One Panel", "CTRL + 1"));
            data.Add(new ShortcutPairs("Mode: Two Panels", "CTRL + 2"));
            data.Add(new ShortcutPairs("Mode: Columns", "CTRL + 3"));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Focus Next Panel", "Tab"));
            data.Add(new ShortcutPairs("Focus Previous Panel", "SHIFT + Tab"));
            data.Add(new ShortcutPairs("Focus Files Panel 1", "ALT + F"));
            data.Add(new ShortcutPairs("Focus Files Panel 2", "ALT + G"));
            data.Add(new ShortcutPairs("Swap Panels", "CTRL + U"));


            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("TROUBLESHOOTING", " "));
            // A long explanation is stored as a description with a blank shortcut, so it shows as
            // a note row rather than a key binding.
            data.Add(new ShortcutPairs("If CTRL+Spacebar does not work for selection, please check if this combo changes Input Languages on taskbar. If you have Chinese keyboard installed (or maybe even some other) Windows will intercept this key. ", " "));

            data.Add(new ShortcutPairs(" ", " "));
            data.Add(new ShortcutPairs("Tell me if you are missing something at support@product.example", " "));
            // ItemsSource is assigned once, after the whole list is built, because a plain List
            // raises no change notifications; rows added to it afterwards would not appear.
            ShortcutsList.ItemsSource = data;
        }

        

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stores the bounds as a Rect built from Left/Top and Width/Height, the same four
            // values the constructor reads back on the next open.
            Melratra.Properties.Settings.Default.HelpWindowPosition = new Rect(new Point(this.Left, this.Top), new Size(this.Width, this.Height));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception, for example when another process holds the clipboard, is ignored,
                // so the click does nothing visible.
                Clipboard.SetText(FolderSizeFromShell.Text);
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTabSelected(object sender, RoutedEventArgs e)
        {
            // If the sender is not a TabItem, the cast yields null and the handler does nothing.
            TabItem tb = sender as TabItem;

            if (tb != null)
            {
                object oo = tb.Content;
                // Only ScrollViewer content is scrolled back to the top; any other content keeps
                // its current position.
                if (oo is ScrollViewer)
                    (oo as ScrollViewer).ScrollToHome();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DownloadThemeBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is built from the button's Tag plus ".xaml", so a button with Tag
                // "dark" requests dark.xaml; a sender that is not a Button, or a null Tag, throws
                // a NullReferenceException that the catch drops.
                Process.Start("http://product.example/themes/" + (sender as Button).Tag.ToString() + ".xaml");
            }
            catch { };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HelpOnFileAge_Click(object sender, RoutedEventArgs e)
        {
            // The window is set as owner before ShowDialog, so the child stays above it;
            // ShowDialog blocks this handler until the child closes.
            WindowHelpFileAge ws = new WindowHelpFileAge();
            ws.Owner = this;
            ws.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ForumBtn_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Passing a web address to Process.Start relies on shell execution to open the
                // default browser, and any launch failure is ignored.
                Process.Start("https://groups.google.com/forum/#!forum/onecommander");
            } catch{}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BTNOpenSvgLink_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed releases page in the default browser; launch errors are swallowed.
            try { Process.Start("https://github.com/maphew/svg-explorer-extension/releases"); } catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BTNOpenFoxitLink_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed download page in the default browser; launch errors are swallowed.
            try { Process.Start("https://www.foxitsoftware.com/pdf-reader/"); } catch { }
        }
    }

    /// <summary>
    /// Row item for the shortcut list; the two strings are exposed as properties because WPF data
    /// binding reads properties, not fields.
    /// </summary>
    internal class ShortcutPairs
    {
        private string _description;
        private string _shortcut;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _description; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _description = value; }
        }
        public string Shortcut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _shortcut; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _shortcut = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShortcutPairs(string d, string s)
        {
            // Assignment goes through the setters, and null or empty strings are stored unchanged.
            Description = d;
            Shortcut = s;
        }
    }
}
