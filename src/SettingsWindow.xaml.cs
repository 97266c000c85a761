/*
 * Code-behind for a settings window that edits the program's stored settings and pushes many of
 * the changes to the main window through the public mainwindowref field, which the caller must set
 * before any handler that uses it runs. The constructor restores the saved window bounds, shows a
 * sample list item built from the program's own executable, and loads the radio-button choices
 * from settings. Most handlers write one setting and then refresh either the sample item or the
 * main window. ApplyChanges runs for both the Apply button and closing, and Window_Closing
 * compares the theme with the one captured at open to decide whether the program must restart.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using Melratra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Melratra.Properties;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Shapes;
using FontFamily = System.Windows.Media.FontFamily;

namespace Melratra
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Owner main window, assigned from outside after construction; refresh, remeasure and
        /// favorites calls all go through it.
        /// </summary>
        public MainWindow mainwindowref;
        /// <summary>
        /// Sample item placed in OneFileHolder so that display options (size units, age format,
        /// font size) can be previewed on a real file entry.
        /// </summary>
        ListBoxItem lbi = new ListBoxItem();
        private FileData dummyfile;
        /// <summary>
        /// Theme name captured when the window opens; Window_Closing compares against it to detect
        /// a theme switch made during this session.
        /// </summary>
        private string ThemeOnOpen = "";
        /// <summary>
        /// Number of columns in the system colour grid built by table_Loaded.
        /// </summary>
        static readonly int COLUMS = 5;

        /// <summary>
        /// Reads the saved bounds before InitializeComponent; the controls are populated after it,
        /// because the named XAML elements exist only once it has run.
        /// </summary>
        public SettingsWindow()
        {
            Top = Melratra.Properties.Settings.Default.SettingsWindowPosition.Top;
            this.Height = Melratra.Properties.Settings.Default.SettingsWindowPosition.Height;
            Left = Melratra.Properties.Settings.Default.SettingsWindowPosition.Left;
            this.Width = Melratra.Properties.Settings.Default.SettingsWindowPosition.Width;

            InitializeComponent();


            lbi.VerticalContentAlignment = VerticalAlignment.Top;
            lbi.SetResourceReference(Panel.BackgroundProperty, "WindowBackgroundBrush");
            // The program's own executable serves as the sample file because it is sure to exist.
            string PathToExe = Assembly.GetEntryAssembly().Location;
            dummyfile = new FileData(new FileInfo(PathToExe));
            lbi.Content = dummyfile;
            lbi.HorizontalAlignment = HorizontalAlignment.Stretch;
            lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            // The Load methods that follow tick the radio buttons that match the stored settings.
            OneFileHolder.Children.Add(lbi);
            SizeViewLoad();
            FileAgeLoad();
            FolderColumnsOptionsLoad();
            CreateFileAgeGradient();
            // In the IsUWP configuration the registry panel and the theme editing text are hidden.
            if (Melratra.Properties.Settings.Default.IsUWP)
            {
                PanelRegistry.Visibility = Visibility.Collapsed;
                ThemeEditingText.Visibility = Visibility.Collapsed;
            }
            // The colour picker lists every public property of SystemColors as a PropertyInfo;
            // comboColors_SelectionChanged reads the chosen one back.
            comboColors.ItemsSource = typeof(System.Windows.SystemColors).GetProperties();
            KeyColorHex.Text = Melratra.Properties.Settings.Default.KeyColor;
            ThemeOnOpen = Melratra.Properties.Settings.Default.ThemeName;
            PreviousError.Text = Melratra.Properties.Settings.Default.LastError;
            // PreviewKeyDown tunnels from the window down, so Escape closes the window even while
            // a child control has focus; closing still runs Window_Closing and so applies the
            // changes.
            PreviewKeyDown += HandleEsc;
        }

        void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }
        /// <summary>
        /// Assigns a new FileData rather than the same instance, so Content really changes and the
        /// item is drawn again with the current settings.
        /// </summary>
        void RefreshLBI()
        {
            string PathToExe = Assembly.GetEntryAssembly().Location;
            lbi.Content = new FileData(new FileInfo(PathToExe));
        }

        private void SliderSettingItemFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent sets the slider's initial value,
            // before the owner has assigned mainwindowref, so that call is skipped.
            if (mainwindowref == null) return;
            RefreshLBI();
            mainwindowref.RemeasureEverything();
        }

        private void ShowDatesToggle_Click(object sender, RoutedEventArgs e)
        {
            mainwindowref.RefreshPath(false);
        }

        /// <summary>
        /// Any stored value other than "KB" or "MB" selects the variable-unit option.
        /// </summary>
        private void SizeViewLoad()
        {
            switch (Melratra.Properties.Settings.Default.FileSizeView)
            {
                case "KB":
                    SizeKB.IsChecked = true;
                    break;
                case "MB":
                    SizeMB.IsChecked = true;
                    break;
                default:
                    Sizevar.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// The radio buttons are read after the click; anything other than KB or MB is stored as
        /// "var", the value SizeViewLoad treats as its default.
        /// </summary>
        private void SizeView_Click(object sender, RoutedEventArgs e)
        {
            if (SizeKB.IsChecked == true)
                Melratra.Properties.Settings.Default.FileSizeView = "KB";
            else if (SizeMB.IsChecked == true)
                Melratra.Properties.Settings.Default.FileSizeView = "MB";
            else
                Melratra.Properties.Settings.Default.FileSizeView = "var";
            RefreshLBI();
        }

        /// <summary>
        /// Only "days" selects the days option; "var" and any other value select the mixed option.
        /// </summary>
        private void FileAgeLoad()
        {
            switch (Melratra.Properties.Settings.Default.FileAgeType)
            {
                case "days":
                    FileAgeDays.IsChecked = true;
                    break;

                case "var":
                    FileAgeMixed.IsChecked = true;
                    break;
                default:
                    FileAgeMixed.IsChecked = true;
                    break;
            }
        }

        private void FileAge_Click(object sender, RoutedEventArgs e)
        {
            if (FileAgeDays.IsChecked == true)
                Melratra.Properties.Settings.Default.FileAgeType = "days";
            else
                Melratra.Properties.Settings.Default.FileAgeType = "var";
            RefreshLBI();
        }

        /// <summary>
        /// Mode 1 or 2 selects its button; any other stored number falls back to option 0.
        /// </summary>
        private void FolderColumnsOptionsLoad()
        {
            switch (Melratra.Properties.Settings.Default.FolderColumnsMode)
            {
                case 2:
                    FolderColumnsOpt2.IsChecked = true;
                    break;
                case 1:
                    FolderColumnsOpt1.IsChecked = true;
                    break;
                default:
                    FolderColumnsOpt0.IsChecked = true;
                    break;

            }
        }
        /// <summary>
        /// Runs only when a drag ends, not on each value change, so the column sizing is recomputed
        /// once per drag.
        /// </summary>
        private void FolderPanelWidthSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            mainwindowref.RefreshFolderColumnsSizing();
        }

        private void FolderColumnsOption_Click(object sender, RoutedEventArgs e)
        {
            // The sender is matched against the three buttons; an unmatched sender leaves the mode
            // unchanged, but the sizing is still refreshed.
            if (sender == FolderColumnsOpt0)
                Melratra.Properties.Settings.Default.FolderColumnsMode = 0;
            else if (sender == FolderColumnsOpt1)
                Melratra.Properties.Settings.Default.FolderColumnsMode = 1;
            else if (sender == FolderColumnsOpt2)
                Melratra.Properties.Settings.Default.FolderColumnsMode = 2;
            mainwindowref.RefreshFolderColumnsSizing();
        }

        /// <summary>
        /// Builds a vertical legend that maps file age to colour, top to bottom: now, then 1, 7,
        /// 30, 365 and 1800 days ago at offsets 0, 0.2, 0.4, 0.6, 0.8 and 1. Each colour comes from
        /// cHelper.ConvertToFileColor, so rebuilding the brush shows what that mapping currently
        /// returns.
        /// </summary>
        public void CreateFileAgeGradient()
        {
            var b = new LinearGradientBrush();
            b.StartPoint = new System.Windows.Point(0, 0);
            b.EndPoint = new System.Windows.Point(0, 1);

            GradientStop g2 = new GradientStop();
            DateTime now = DateTime.Now;
            g2.Color = cHelper.ConvertToFileColor(now);
            g2.Offset = 0;
            b.GradientStops.Add(g2);

            GradientStop g3 = new GradientStop();
            // Past stops use .Date, i.e. midnight of that day; only the first stop uses the
            // current time.
            g3.Color = cHelper.ConvertToFileColor(now.AddDays(-1).Date);
            g3.Offset = 0.2;
            b.GradientStops.Add(g3);

            GradientStop g4 = new GradientStop();
            g4.Color = cHelper.ConvertToFileColor(now.AddDays(-7).Date);
            g4.Offset = 0.4;
            b.GradientStops.Add(g4);

            GradientStop g5 = new GradientStop();
            g5.Color = cHelper.ConvertToFileColor(now.AddDays(-30).Date);
            g5.Offset = 0.6;
            b.GradientStops.Add(g5);

            GradientStop g6 = new GradientStop();
            g6.Color = cHelper.ConvertToFileColor(now.AddDays(-365).Date);
            g6.Offset = 0.8;
            b.GradientStops.Add(g6);

            GradientStop g7 = new GradientStop();
            g7.Color = cHelper.ConvertToFileColor(now.AddDays(-1800).Date);
            g7.Offset = 1;
            b.GradientStops.Add(g7);

            AgeGradient.Fill = b;
        }

        /// <summary>
        /// Rebuilds the age legend so that it follows the saturation slider.
        /// </summary>
        private void SliderSettingSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CreateFileAgeGradient();
        }

        /// <summary>
        /// Shared handler for the colour text boxes: Tag names both an application resource key and
        /// a settings property. On Return the text gets a leading "#" if missing, e.g. "FF8800"
        /// becomes "#FF8800"; a one-character entry is left as typed.
        /// </summary>
        private void TextBox_KeyUp_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            TextBox txt = (TextBox)sender;
            string s = txt.Text;
            if (string.IsNullOrWhiteSpace(s)) return;
            if (s.Length > 1)
                if (s.Substring(0, 1) != "#")
                    s = "#" + s;

            try
            {
                string tag = txt.Tag.ToString();
                // ColorConverter throws on text it cannot parse; the empty catch then leaves both
                // the resource and the setting as they were.
                var b = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(s));
                // Replacing the resource is what lets controls that reference this key by dynamic
                // resource pick up the new brush at once.
                Application.Current.Resources[tag] = b;
                Melratra.Properties.Settings.Default[tag] = s;
            }
            catch { }
        }

        /// <summary>
        /// Fills a colour box from the setting named by its Tag, the same key TextBox_KeyUp_1
        /// writes back.
        /// </summary>
        private void ColorTXT_Loaded(object sender, RoutedEventArgs e)
        {
            var txt = (TextBox)sender;
            txt.Text = Melratra.Properties.Settings.Default[txt.Tag.ToString()].ToString();
        }


        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Shared by the Apply button and Window_Closing, so closing performs the same refresh,
        /// theme load and key colour update as Apply.
        /// </summary>
        private void ApplyChanges()
        {
            mainwindowref.RemeasureEverything();
            mainwindowref.RefreshPath(false);
            Themer.LoadThemeFromPath(Melratra.Properties.Settings.Default.CustomThemePath);
            TryUpdateKeyColor(KeyColorHex.Text);
        }

        /// <summary>
        /// After applying, a theme that differs from ThemeOnOpen needs a restart. While the
        /// Taskmaster batch worker is busy only a message is shown, so the copying is not
        /// interrupted; otherwise the application is shut down.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ApplyChanges();
            if (ThemeOnOpen != Melratra.Properties.Settings.Default.ThemeName)
            {
                if (mainwindowref.MyTaskmasterControl.BatchWorker.IsWorking == true)
                {
                    System.Windows.MessageBox.Show("Theme changed. After Taskmaster is done copying, restart program to see all changes");
                }
                else
                {
                    System.Windows.MessageBox.Show("Theme changed. Program will be closed. Run again to see all changes");
                    System.Windows.Application.Current.Shutdown();
                }
            }
            
            // The current bounds are stored so that the constructor can restore them the next time
            // the window opens.
            Melratra.Properties.Settings.Default.SettingsWindowPosition = new System.Windows.Rect(new System.Windows.Point(Left, Top), new System.Windows.Size(this.Width, this.Height));

        }
        /// <summary>
        /// Each subfolder of the "Themes" folder beside the executable becomes one theme entry,
        /// named after the folder, with an optional thumbnail.png. Any error while locating the
        /// folder returns silently, and errors while listing are swallowed, leaving whatever
        /// entries were already added.
        /// </summary>
        private void ThemesComboPopulate()
        {   
            // Clearing sets SelectedIndex to -1, which ThemeChanged ignores.
            ThemesCombo.Items.Clear();
            string ThemesPath="";
            try
            {
                string PathToExe = Assembly.GetEntryAssembly().Location;
                ThemesPath = Path.Combine(Path.GetDirectoryName(PathToExe), "Themes");
                if(Directory.Exists(ThemesPath) == false)
                {
                    System.Windows.MessageBox.Show("There is no Themes folder");
                        return;
                }
            }
            catch (Exception)
            {
                return;
            }
          
            try
            {
                IEnumerable<ThemeData> dirs = Directory.GetDirectories(ThemesPath).Select(dir => new ThemeData() { ThemeName = new FileInfo(dir).Name, ThemePath = dir, Thumbnail = GetThemeThumbnailFromPath(System.IO.Path.Combine(dir, "thumbnail.png")) });
                foreach(ThemeData dd in dirs)
                {
                    // The "Scrollbar" folder is skipped and never listed as a theme.
                    if (dd.ThemeName == "Scrollbar")
                    {
                        continue;
                    }
                    // Folders whose names contain "Acrylic" (case-sensitive here) are listed only
                    // while UseAcrylic is on.
                    if (dd.ThemeName.Contains("Acrylic") && Melratra.Properties.Settings.Default.UseAcrylic == false)
                    {
                        continue;
                    }
                    ThemesCombo.Items.Add(dd);
                    // Selecting the current theme raises ThemeChanged, which returns early because
                    // the name equals the stored ThemeName.
                    if (dd.ThemeName == Melratra.Properties.Settings.Default.ThemeName)
                        ThemesCombo.SelectedItem = dd;
                }
            }
            catch { }
        }

        // create thumbnails from image file
        private BitmapSource GetThemeThumbnailFromPath(string mypath)
        {
            // Returns null when the file is missing or fails to load, so ThemeData.Thumbnail may
            // be null.
            if (File.Exists(mypath) == false) return null;
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new System.Uri(mypath);
                bi.EndInit();
                // A frozen bitmap is immutable and can be used from any thread.
                bi.Freeze();
                return bi;
            }
            catch { return null; }
        }

        /// <summary>
        /// Item type shown in ThemesCombo; ThemeName is compared against the ThemeName setting.
        /// </summary>
        public class ThemeData
        {
            public string ThemeName { get; set; }
            public string ThemePath { get; set; }
            public BitmapSource Thumbnail { get; set; }
        }

        /// <summary>
        /// Only stores the choice and shows the restart notice; the theme is applied later, when
        /// Window_Closing finds that ThemeName differs from ThemeOnOpen.
        /// </summary>
        private void ThemeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ThemesCombo.SelectedIndex == -1) return;
            ThemeData DD = (ThemeData)ThemesCombo.SelectedValue;
            if (DD.ThemeName == Melratra.Properties.Settings.Default.ThemeName) return;
            // Choosing "Nortorn" while IsPro is set also switches the font to Consolas.
            if (DD.ThemeName == "Nortorn" && Melratra.Properties.Settings.Default.IsPro == true)
                Melratra.Properties.Settings.Default.Font = "Consolas";
            // Unlike the filter in ThemesComboPopulate, this test ignores case; it turns
            // UseAcrylic on for acrylic themes and off for all others.
            if(DD.ThemeName.ToLowerInvariant().Contains("acrylic"))
                Melratra.Properties.Settings.Default.UseAcrylic = true;
            else
                Melratra.Properties.Settings.Default.UseAcrylic = false;
            string name = DD.ThemeName;
            Melratra.Properties.Settings.Default.ThemeName = name;
            ThemeChangeMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The theme list is built on load, not in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ThemesComboPopulate();
        }

        /// <summary>
        /// Clears the stored list and the panel, then saves at once, so the clearing persists even
        /// if the program exits abnormally.
        /// </summary>
        private void HistoryPathsClear_Click(object sender, RoutedEventArgs e)
        {
            Melratra.Properties.Settings.Default.ListRecentPaths = "";
            mainwindowref.PanelRecentPaths.Clear();
            Melratra.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens a .reg file kept beside the executable through the shell, which hands it to the
        /// registry importer; a missing file or a refused prompt throws and is ignored, and the
        /// notice is then not shown.
        /// </summary>
        private void RegistryFix3dsMaxBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string p = Assembly.GetEntryAssembly().Location;
                string exePath = Path.Combine(Directory.GetParent(p).ToString(), "maxthumb.reg");
                Process.Start(exePath);
                RegistryFixMessage.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Same as the other registry button, using pdfthumb.reg.
        /// </summary>
        private void RegistryFixPdfBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string p = Assembly.GetEntryAssembly().Location;
                string exePath = Path.Combine(Directory.GetParent(p).ToString(), "pdfthumb.reg");
                Process.Start(exePath);
                RegistryFixMessage.Visibility = Visibility.Visible;
            }
            catch { }
        }

        private void UnlockClicked(object sender, MouseButtonEventArgs e)
        {
        }

      
        /// <summary>
        /// Copies the selected item's Tag into TaskmasterMode; items without a Tag, or with a Tag
        /// outside the five listed, leave the setting unchanged.
        /// </summary>
        private void TaskmasterModesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            ComboBoxItem theItem = (ComboBoxItem)c.SelectedItem;
            if (theItem.Tag == null) return;
            string name = theItem.Tag.ToString();
            switch (name)
            {
                case "update":
                    Melratra.Properties.Settings.Default.TaskmasterMode = "update";
                    break;
                case "overwrite":
                        Melratra.Properties.Settings.Default.TaskmasterMode = "overwrite";
                        break;
                case "skip":
                        Melratra.Properties.Settings.Default.TaskmasterMode = "skip";
                        break;
                case "rename":
                     Melratra.Properties.Settings.Default.TaskmasterMode = "rename";
                        break;
                case "ask":
                    Melratra.Properties.Settings.Default.TaskmasterMode = "ask";
                    break;
            }
        }

        /// <summary>
        /// A null dialog result counts as false. On true the favorites panel reloads and the
        /// program exits so that the restored settings take full effect on the next run.
        /// </summary>
        private void RestoreOldSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            bool posOption = true;
            UpgradeSettingsWindow fw = new UpgradeSettingsWindow();
            bool response = fw.ShowDialog() ?? false;
            if (response == false)
            {
                return;
            }
            else if (response == posOption)
            {
                mainwindowref.PanelFavorites.Reload();
                System.Windows.MessageBox.Show("Settings reloaded. Program will close. Run again to see all changes.");
                System.Windows.Application.Current.Shutdown();
                return;
            }

        }

        /// <summary>
        /// Uses the Windows Forms font dialog; on anything but Cancel it stores the font name and
        /// shows the restart notice. A size other than 8 is rounded into ItemFontSize; Math.Round
        /// rounds halves to even, so 10.5 gives 10 and 11.5 gives 12.
        /// </summary>
        private void FontChooserBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FontDialog MyDialog = new System.Windows.Forms.FontDialog();
            try
            {
               
                System.Windows.Forms.DialogResult result = MyDialog.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.Cancel)
                {
                    Melratra.Properties.Settings.Default.Font = MyDialog.Font.Name;
                    FontChangeMessage.Visibility = Visibility.Visible;
                    if(MyDialog.Font.Size != 8)
                        Melratra.Properties.Settings.Default.ItemFontSize = (int)Math.Round(MyDialog.Font.Size);
                }
            }
            catch (Exception)
            {
                // The dialog throws for fonts it cannot handle, and the message here reports that
                // only TrueType fonts are supported.
                System.Windows.MessageBox.Show("Invalid Font - Only TrueType are supported");
            }
        }

        private void FontChooserDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            Melratra.Properties.Settings.Default.Font = "Segoe UI";
            FontChangeMessage.Visibility = Visibility.Visible;
        }
        private void FontChooserMonospaceBtn_Click(object sender, RoutedEventArgs e)
        {
            Melratra.Properties.Settings.Default.Font = "Consolas";
            FontChangeMessage.Visibility = Visibility.Visible;
        }

        private void TThumbnailToggle_Click(object sender, RoutedEventArgs e)
        {
            mainwindowref.RefreshPath(false);
        }

        /// <summary>
        /// Lays the children of the colour grid out row by row in COLUMS columns. With 12 items, 12
        /// / 5 = 2 and the loop runs 0..2, giving 3 rows and min(12, 5) = 5 columns; child 7 lands
        /// at column 7 % 5 = 2, row 7 / 5 = 1.
        /// </summary>
        private void table_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid grid)
            {
                // Definitions are added only when none exist, so a repeated Loaded event does not
                // multiply them.
                if (grid.RowDefinitions.Count == 0)
                    for (int i = 0; i <= comboColors.Items.Count / COLUMS; ++i)
                        grid.RowDefinitions.Add(new RowDefinition());
                if (grid.ColumnDefinitions.Count == 0)
                    for (int i = 0; i < Math.Min(comboColors.Items.Count, COLUMS); ++i)
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < grid.Children.Count; ++i)
                {
                    Grid.SetColumn(grid.Children[i], i % COLUMS);
                    Grid.SetRow(grid.Children[i], i / COLUMS);
                }
            }
        }

        private void comboColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string value = comboColors.SelectedValue.ToString();
                // SystemColors properties are listed as PropertyInfo; a Color property gives its
                // colour. Entries of other types (brushes, keys) fail the cast and the empty catch
                // ignores the pick.
                System.Windows.Media.Color c = (System.Windows.Media.Color)((System.Reflection.PropertyInfo)comboColors.SelectedItem).GetValue(null);
                // The hex text goes through TryUpdateKeyColor, the same path as typed input, so
                // typed and picked colours share the same checks.
                KeyColorHex.Text = "#" + cHelper.ColorToHexString(c);
                TryUpdateKeyColor(KeyColorHex.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty text or a lone "#" clears KeyColor and reapplies the current theme. Other input
        /// shorter than 6 characters, counting any "#", is ignored, e.g. "#FFF"; otherwise a
        /// missing "#" is prepended and the text must parse as a colour before it is stored and
        /// applied.
        /// </summary>
        private void TryUpdateKeyColor(string c)
        {
            if (String.Empty == c || c == "#")
            {
                Melratra.Properties.Settings.Default.KeyColor = "";
                Themer.ThemeChange(Melratra.Properties.Settings.Default.ThemeName);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(c) || c.Length < 6) return;
                if (c.Substring(0, 1) != "#")
                    c = "#" + c;
                try
                {
                    // The parsed value is not used; the conversion only checks the text, and a
                    // parse failure skips the store through the empty catch.
                    System.Windows.Media.Color color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(c);
                    Melratra.Properties.Settings.Default.KeyColor = c;
                    Themer.UpdateKeyColor();
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on each key release, so partial input is tried repeatedly; short or unparsable text
        /// is simply ignored until it becomes valid.
        /// </summary>
        private void KeyColorHex_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TryUpdateKeyColor(KeyColorHex.Text);
        }

        private void HelpOnFileAge_Click(object sender, RoutedEventArgs e)
        {
            new WindowHelpFileAge() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Reload drops unsaved in-memory changes and rereads the settings file. If that file is
        /// corrupt, the inner ConfigurationErrorsException carries its path: Yes deletes the file
        /// and reloads the defaults, and No ends the process at once, without any closing handlers.
        /// </summary>
        private void ResetSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Melratra.Properties.Settings.Default.Reload();
            }
            catch (ConfigurationException ex)
            {
                string filename = ((ConfigurationErrorsException)ex.InnerException).Filename;

                if (System.Windows.MessageBox.Show("<ProgramName> has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. <ProgramName> must reset your user settings in order to continue.\n\nClick Yes to reset your user settings and continue.\n\nClick No if you wish to attempt manual repair or to rescue information before proceeding.", "Corrupt user settings", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error) == System.Windows.MessageBoxResult.Yes)
                {
                    File.Delete(filename);
                    Melratra.Properties.Settings.Default.Reload();
                }
                else
                    Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Clipboard access can fail while another process holds the clipboard; such failures are
        /// ignored.
        /// </summary>
        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.SetText(Melratra.Properties.Settings.Default.LastError);
            }
            catch { }
        }

        /// <summary>
        /// The acrylic filter in ThemesComboPopulate reads UseAcrylic, so the list is rebuilt
        /// whenever this checkbox is checked; software rendering is also turned off.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ThemesComboPopulate(); // rebuild list
            Melratra.Properties.Settings.Default.ForceSoftwareRendering = false;
        }

        private void KeyFromSystem_Click(object sender, RoutedEventArgs e)
        {
            // When the glass brush is a SolidColorBrush, its ToString gives the colour as
            // "#AARRGGBB", which TryUpdateKeyColor accepts.
            Brush b = SystemParameters.WindowGlassBrush;
            KeyColorHex.Text = b.ToString();
            TryUpdateKeyColor(KeyColorHex.Text);
        }

        /// <summary>
        /// After confirmation, runs cmd elevated through the "runas" verb, which requires
        /// UseShellExecute. The two reg commands are joined with "&amp;", so the second runs even
        /// if the first fails; /ve writes the key's default value and /f overwrites without
        /// prompting. A refused elevation or a failed start shows the MSG_F_CMDFail message.
        /// </summary>
        private void SetAsDefaultFileManager_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Modify registry values?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error) == System.Windows.MessageBoxResult.Yes)
            {
                try
                {
                    // The command opens the folder ("%1") with this program; reg reads \" as a quote.
                    string val = "\\\"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\\\" \\\"%1\\\"";
                    string key = @"HKEY_CURRENT_USER\Software\Classes\Directory\shell\onecommander";
                    Process p = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Verb = "runas";
                    startInfo.FileName = "cmd.exe";
                    startInfo.RedirectStandardInput = false;
                    startInfo.UseShellExecute = true;
                    // The menu label, then the command under it.
                    startInfo.Arguments = $@"/c Reg Add ""{key}"" /ve /t REG_SZ /d ""Open in One Commander"" /f & Reg Add ""{key}\command"" /ve /t REG_SZ /d ""{val}"" /f";
                    p.StartInfo = startInfo;
                    p.Start();

                }
                catch (Exception)
                {
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_CMDFail"));
                }
            }
        }

        /// <summary>
        /// An empty string takes the reset branch of TryUpdateKeyColor, which clears KeyColor and
        /// reapplies the theme.
        /// </summary>
        private void KeyResetColor_Click(object sender, RoutedEventArgs e)
        {
            KeyColorHex.Text = "";
            TryUpdateKeyColor("");
        }

        /// <summary>
        /// Only shows the restart notice; the rendering setting itself is not changed here.
        /// </summary>
        private void BtnSoftwareRendering_Click(object sender, RoutedEventArgs e)
        {
            SoftwareModeChangedMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any key release in the metadata box shows the notice, whether or not the text changed.
        /// </summary>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            MetadataChangedMessage.Visibility = Visibility.Visible;
        }

        private void FavoritesApply_Click(object sender, RoutedEventArgs e)
        {
            mainwindowref.PanelFavorites.Reload();
        }

        /// <summary>
        /// Writes the raw ListFavorites text to the chosen file, by default in the user's Documents
        /// folder; write errors are ignored and the info message is then skipped.
        /// </summary>
        private void FavoritesBackup_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Text file (*.txt)|*.txt";
            dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            dialog.AddExtension = true;
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    File.WriteAllText(dialog.FileName, Melratra.Properties.Settings.Default.ListFavorites);
                    MyEventAggregator.InfoMessage("Favorites Backed up.");

                }
                catch (Exception)
                {

                }
            }
            // The path is kept only if the user says yes. FavoritesBackupPath then names the file
            // written on each close.
            // A cancelled dialog leaves no file name, and nothing to ask about.
            if (!string.IsNullOrEmpty(dialog.FileName) && System.Windows.MessageBox.Show("Would you like program to backup favorites into this file each time you close it?", "Regular Backup?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Melratra.Properties.Settings.Default.FavoritesBackupPath = dialog.FileName;
            }
        }

        /// <summary>
        /// Replaces the whole favorites setting with the file's text and reloads the panel; if the
        /// read throws, the assignment never happens and the favorites stay unchanged.
        /// </summary>
        private void FavoritesRestore_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Text file (*.txt)|*.txt";
            dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            dialog.AddExtension = true;
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    Melratra.Properties.Settings.Default.ListFavorites = File.ReadAllText(dialog.FileName);
                    mainwindowref.PanelFavorites.Reload();
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
