/*
 * Fills an About window and routes its buttons to outside pages and dialogs. The constructor
 * builds the version text, shows or hides the store buttons from saved settings, and starts
 * loading the supporter list from an embedded resource, which it shuffles. Most handlers open a
 * link through Process.Start and swallow any failure, so a bad link never closes the window. The
 * feedback handler asks for text in a WindowFeedback and passes it, with the gathered settings, to
 * cLog.SendReport. Holding Ctrl+Shift on that button opens the install folder instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Melratra {
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window {
      
        #region "Constructor"
        public WindowAbout() {
            InitializeComponent();
            LoadBackers();
            // The vote button starts hidden. It is shown only for the store build when the user
            // has not voted, has more than seven runs and has no recorded crashes; for example 8
            // runs and 0 crashes shows it, but 7 runs does not.
            BTNVote.Visibility = Visibility.Collapsed;
            if (Melratra.Properties.Settings.Default.IsUWP) {
                BTNGetPro.Visibility = Visibility.Visible;
                if (!Melratra.Properties.Settings.Default.HasVoted && Melratra.Properties.Settings.Default.NumberOfRuns>7 && Melratra.Properties.Settings.Default.NumberOfCrashes<1)
                        BTNVote.Visibility= Visibility.Visible;
            } else {
                BTNGetPro.Visibility = Visibility.Collapsed;
            }
            Assembly assemblyInfo = Assembly.GetEntryAssembly();
            String Ver = (assemblyInfo.GetName().Version).ToString();
            if (Environment.Is64BitProcess) Ver += " (64 bit)"; else Ver += " (32 bit)";
            // Pro is checked after the store branch, so a store build with IsPro still hides
            // BTNGetPro even though that branch made it visible.
            if (Melratra.Properties.Settings.Default.IsPro) {
                Ver += " + PRO Add-on";
                BTNGetPro.Visibility = Visibility.Collapsed;
            }
            txtName.Text += Ver;
            // PreviewKeyDown tunnels from the window down to the focused control, so the window
            // sees Escape first and closes whatever control has focus.
            PreviewKeyDown += HandleEsc;
        }

        #endregion

        #region "Handlers"

        private void HandleEsc(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) Close();
        }
        /// <summary>
        /// Opens the folder holding the entry assembly. Close runs only if Process.Start did not
        /// throw, so on failure the window stays open silently.
        /// </summary>
        private void LocationBtn_Click(object sender, RoutedEventArgs e) {
            try {
                string LocationString = Assembly.GetEntryAssembly().Location;
                var FolderLocation = Directory.GetParent(LocationString);
                Process.Start(FolderLocation.ToString());
                Close();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Process.Start with a URL hands it to the shell's default handler. The empty catch keeps
        /// a missing handler from surfacing as an error.
        /// </summary>
        private void BlogBtn_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("http://www.product.example/blog");
            } catch { }
        }
        private void ForumBtn_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://forum.product.example");
            } catch { }
        }
        /// <summary>
        /// Because this is async void, the constructor does not wait for it. The list is read
        /// without blocking, and ItemsSource is set afterwards on the UI thread that started the
        /// call.
        /// </summary>
        private async void LoadBackers() {
            Assembly _assembly;
            String resourceName="Melratra.backers.txt";
            List<String> Backers = new List<string>();

            _assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = _assembly.GetManifestResourceStream(resourceName)) {
                using (StreamReader reader = new StreamReader(stream)) {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                        Backers.Add(line);
                }
            }

            List<String> BackersRandomList = new List<string>();

            Random r = new Random();
            int randomIndex = 0;
            // Draws items without replacement, which gives a random order with no repeats. For
            // example, with [A,B,C], Next(0,3) returning 1 picks B and leaves [A,C], and the loop
            // ends after exactly as many passes as there were lines.
            while (Backers.Count > 0) {
                randomIndex = r.Next(0, Backers.Count); //Choose a random object in the list
                BackersRandomList.Add(Backers[randomIndex]); //add it to the new, random list
                Backers.RemoveAt(randomIndex); //remove to avoid duplicates
            }

            BackersList.ItemsSource = BackersRandomList;
        }

        private void AlternativeToBtn_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://alternativeto.net/software/bitcommander/");
            } catch { }
        }

        private void BTNSocialFacebook_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://www.facebook.com/exampleproduct");
            } catch { }
        }

        private void BTNSocialGooglePlus_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://plus.google.com/+exampleproduct");
            } catch { }
        }

        private void BTNSocialTwitter_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://twitter.com/exampleproduct");
            } catch { }
        }

        #endregion

        #region "Crash Report"
        /// <summary>
        /// With both Ctrl and Shift held, this only opens the install folder. Otherwise it shows
        /// the help hint, gathers the settings, and then opens the modal feedback window.
        /// </summary>
        private void FeedbackBtn_Click(object sender, RoutedEventArgs e) {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                string LocationString = Assembly.GetEntryAssembly().Location;
                var FolderLocation = Directory.GetParent(LocationString);
                Process.Start(FolderLocation.ToString());
            }
            else {
                MessageBox.Show("Before submitting the feedback please check the Help for an answer (The ? button on the main window)");
                // The settings are captured before the dialog opens, so they reflect the state
                // when the button was pressed.
                string settings = cLog.GetAllSettings();
                var dlg = new WindowFeedback() {
                    Owner = this
                };
                if (dlg.ShowDialog() == true) {
                    // Nothing is sent for empty text. WindowFeedback's OK leaves empty text
                    // unchanged, so this check still holds after the e-mail is appended elsewhere.
                    if (dlg.ResponseText == "") return;
                    var report = dlg.ResponseText;
                    cLog.SendReport(report, settings, "FEEDBACK");
                }
            }
        }
        #endregion
        #region "Open Source"
        private void BTNAlphaFS_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://github.com/alphaleonis/AlphaFS/blob/develop/LICENSE.md");
            } catch { }
        }
        private void BTNSevenZipSharp_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://sevenzipsharp.codeplex.com/license");
            } catch { }

        }
        private void BTN7z_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("http://www.7-zip.org/license.txt");
            } catch { }

        }
        private void BTNVirtualDesktop_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://github.com/Grabacr07/VirtualDesktop/blob/master/LICENSE");
            } catch { }
        }
        private void BTNMagick_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://magick.codeplex.com/license");
            } catch { }
        }
        private void BTNImageMagick_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("http://www.imagemagick.org/script/license.php");
            } catch (Exception) {
            }
        }
        private void WebsiteBtn_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("http://www.product.example");
            } catch { }
        }
        private void BTNVote_Click(object sender, RoutedEventArgs e) {
            try {
                // HasVoted is set before the store is launched, so the constructor's check hides
                // the vote button on later openings even if the launch fails.
                Melratra.Properties.Settings.Default.HasVoted = true;
                Process.Start("ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID");
            } catch { }
        }
        private void BTNGetPro_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://www.microsoft.com/en-us/store/p/one-commander/YOUR_STORE_ADDON_ID");
            } catch { }
        }
        private void WebsiteBtn_Click_1(object sender, RoutedEventArgs e) {
            try {
                Process.Start("http://www.product.example");
            } catch { }
        }

        /// <summary>
        /// The cast requires the application's main window to be a MainWindow; any other type
        /// throws InvalidCastException here.
        /// </summary>
        private void BTNDisclaimer_Click(object sender, RoutedEventArgs e) {
            MainWindow myParent = (MainWindow)Application.Current.MainWindow;
            myParent.LicenseDialogOpen();
        }

        private void BTNFluentWPF_Click(object sender, RoutedEventArgs e) {
            try {
                Process.Start("https://github.com/sourcechord/FluentWPF/blob/master/LICENSE");
            } catch { }
        }
        #endregion
    }
}
