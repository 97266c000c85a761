/*
 * A startup window that takes the main window's saved placement, shows a background image and the
 * entry assembly version, and reports loading progress. Placement comes from settings: docked to
 * the right edge of the screen under the cursor, filling the work area, restored from saved
 * bounds, or a 530-wide default. AddMessage, BringToFront, HideWindow and LoadComplete marshal
 * their work through Dispatcher.Invoke, so a loader thread can call them. After SetFirstStart, a
 * layout and theme picker replaces the progress text. SelectionMade previews the choice, and
 * Start_Click writes it to settings and raises response. LoadComplete fades the window out and
 * then shuts down its dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Reflection;
using Melratra;

namespace Melratra
{
    public partial class AnimatedSplashScreenWindow : Window, ISplashScreen
    {
        public delegate void SplashResponse(bool result);
        /// <summary>
        /// Only Start_Click raises this, always with true, before the picker is hidden.
        /// </summary>
        public event SplashResponse response;
        /// <summary>
        /// Both selections stay empty until a radio button in their group is checked; the layout
        /// holds "2" or "0".
        /// </summary>
        private string SelectionTheme;
        private string SelectionLayout;
        private bool bFirstStart;

        public AnimatedSplashScreenWindow()
        {
            SelectionTheme = string.Empty;
            SelectionLayout = string.Empty;
            bFirstStart = false;
            // Placement is applied before InitializeComponent loads the XAML.
            WindowModeChanged();

            if (Properties.Settings.Default.ForceSoftwareRendering)
            {
                // ProcessRenderMode is process-wide, so software rendering then applies to every
                // WPF window in the process, not only this one.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            InitializeComponent();

            try
            {
                // Any failure, such as a missing LastScreen file or one that is not an image, is
                // swallowed and the background from the XAML stays.
                string s = Path.Combine(cHelperFiles.GetSettingsDir(), "LastScreen");

                BitmapImage bitMap = new BitmapImage();
                bitMap.BeginInit();
                bitMap.UriSource = new Uri(s, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit so the file is not held open, and
                // Freeze makes the bitmap immutable.
                bitMap.CacheOption = BitmapCacheOption.OnLoad;
                bitMap.EndInit();
                bitMap.Freeze();

                // Scaling by 0.2 keeps a fifth of each dimension: 1920x1080 becomes 384x216, and
                // the brush stretches that back over the background as a low-detail preview.
                TransformedBitmap transformedBitmap = new TransformedBitmap(bitMap, new ScaleTransform(0.2, 0.2));

                ImageBrush brush = new ImageBrush(transformedBitmap);
                brush.Freeze();
                bck.Background = brush;
            }
            catch (Exception) { }

            var assembly = Assembly.GetEntryAssembly();
            string v = assembly.GetName().Version.ToString();
            if (Properties.Settings.Default.IsPro)
            {
                v += " + PRO";
            }

            versionText.Text += v;
        }

        /// <summary>
        /// Unlike the other public methods, this touches controls directly, so it must be called on
        /// the window's own thread.
        /// </summary>
        public void SetFirstStart()
        {
            bFirstStart = true;
            FirstStartPanel.Visibility = Visibility.Visible;
            UpdateMessageTextBox.Visibility = Visibility.Hidden;
            EllipsesTextBlock.Visibility = Visibility.Hidden;
        }

        public void AddMessage(string message)
        {
            // Invoke blocks the caller until the UI thread has applied the text.
            Dispatcher.Invoke(delegate { UpdateMessageTextBox.Text = message; });
        }

        public void LoadComplete()
        {
            Dispatcher.Invoke(new Action(Close_Anim));
        }

        public void BringToFront()
        {
            Dispatcher.Invoke(new Action(BringToFront_Utlility));
        }

        public void HideWindow()
        {
            Dispatcher.Invoke(new Action(HideWindow_Utility));
        }

        private void WindowModeChanged()
        {
            if (Properties.Settings.Default.WindowDock)
                WindowDock();
            else
                WindowFloat();
        }

        private void WindowDock()
        {
            // Docked mode uses the screen under the mouse cursor, not necessarily the primary
            // screen.
            System.Drawing.Point newCursorPosition = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromPoint(newCursorPosition);

            Height = currentScreen.WorkingArea.Height;
            Width = Properties.Settings.Default.WindowDockWidth;

            // This right-aligns the window: a working area with left 1920 and width 1920 and a
            // dock width of 400 gives Left = 1920 + 1920 - 400 = 3440.
            Left = currentScreen.WorkingArea.Width + currentScreen.WorkingArea.Left - Properties.Settings.Default.WindowDockWidth;
            Top = currentScreen.WorkingArea.Top;
        }

        private void WindowFloat()
        {
            // SystemParameters.WorkArea is the primary screen's work area; the window is sized to
            // it rather than put in the Maximized state.
            if (Properties.Settings.Default.WindowMaximized)
            {
                double width = SystemParameters.WorkArea.Width;
                double height = SystemParameters.WorkArea.Height;
                Width = width;
                Height = height;
                Left = SystemParameters.WorkArea.TopLeft.X;
                Top = SystemParameters.WorkArea.TopLeft.Y;
            }
            else
            {
                WindowState = WindowState.Normal;
                // A saved height of 0 is taken to mean no position was ever saved.
                if (Properties.Settings.Default.WindowPosition.Height != 0)
                {
                    Left = Properties.Settings.Default.WindowPosition.Left;
                    Top = Properties.Settings.Default.WindowPosition.Top;
                    Width = Properties.Settings.Default.WindowPosition.Width;
                    Height = Properties.Settings.Default.WindowPosition.Height;
                }
                else
                {
                    double width = SystemParameters.WorkArea.Width;
                    double height = SystemParameters.WorkArea.Height;
                    Width = 530;
                    Height = height;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    Left = SystemParameters.WorkArea.TopLeft.X;
                    Top = SystemParameters.WorkArea.TopLeft.Y;
                }
            }

            // Only the floating branches set these; docked mode keeps the XAML's resize mode and
            // style.
            ResizeMode = ResizeMode.CanResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Any other value, including "0" or an empty string, stores LayoutMode 0.
            if (SelectionLayout == "2")
                Properties.Settings.Default.LayoutMode = 2;
            else
                Properties.Settings.Default.LayoutMode = 0;

            // Settings are assigned here but not saved.
            Properties.Settings.Default.ThemeName = SelectionTheme;

            response(true);

            FirstStartPanel.Visibility = Visibility.Hidden;

            UpdateMessageTextBox.Visibility = Visibility.Visible;
            EllipsesTextBlock.Visibility = Visibility.Visible;
        }

        private void SelectionMade(object sender, RoutedEventArgs e)
        {
            // Each group takes its first checked button; if none is checked, the previous value
            // stays.
            if (LayoutDualPane.IsChecked == true)
                SelectionLayout = "2";
            else if (LayoutOCv1.IsChecked == true)
                SelectionLayout = "0";

            if (ThemeWhite.IsChecked == true)
                SelectionTheme = "White";
            else if (ThemeLight.IsChecked == true)
                SelectionTheme = "Light";
            else if (ThemeDark.IsChecked == true)
                SelectionTheme = "Dark";

            // Start is enabled once both groups are chosen, and nothing here disables it again.
            if (SelectionLayout != string.Empty && SelectionTheme != string.Empty)
                BTNStart.IsEnabled = true;

            // The preview needs a theme, and the layout falls back to "2": choosing Dark before
            // any layout loads "dark-2.png".
            string layout = "2";
            if(SelectionTheme == string.Empty) return;
            if (SelectionLayout != string.Empty)
                layout = SelectionLayout;

            LoadBck(SelectionTheme, layout);
        }

        private void LoadBck(string theme, string layout)
        {
            try
            {
                string s = Path.Combine(cHelperFiles.GetSettingsDir(), "LastScreen");

                BitmapImage bitMap = new BitmapImage();
                bitMap.BeginInit();
                // The theme is lowercased and joined to the layout, so Light with layout 0 names
                // "light-0.png" in the Images resources; a missing resource throws and is
                // swallowed.
                bitMap.UriSource = new Uri("pack://application:,,,/OneCommanderV2;component/Images/" + theme.ToLowerInvariant() + "-" + layout + ".png", UriKind.Absolute);
                bitMap.CacheOption = BitmapCacheOption.OnLoad;
                bitMap.EndInit();
                bitMap.Freeze();

                ImageBrush brush = new ImageBrush(bitMap);
                brush.Freeze();
                bck.Background = brush;
            }
            catch (Exception) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this handler until the upgrade window is closed.
            UpgradeSettingsWindow w = new UpgradeSettingsWindow();
            w.ShowDialog();
        }

        private void Close_Anim()
        {
            if (IsActive)
            {
                // Setting and clearing Topmost raises the window to the top of the z-order without
                // leaving it pinned there.
                Topmost = true;
                Topmost = false;
            }

            // Opacity goes from its current value to 0 over 0.3 seconds.
            DoubleAnimation da = new DoubleAnimation(0, TimeSpan.FromSeconds(0.3));
            da.Completed += new EventHandler(Close_Anim_Completed);
            BeginAnimation(OpacityProperty, da);
        }
        /// <summary>
        /// The window's dispatcher is shut down instead of calling Close, which stops message
        /// processing on its thread.
        /// </summary>
        private void Close_Anim_Completed(object s, EventArgs a) => Dispatcher.InvokeShutdown();

        private void BringToFront_Utlility()
        {
            Topmost = true;
            Topmost = false;
            // Focus and Activate follow the z-order toggle, so the window also takes keyboard
            // input.
            Focus();
            Activate();
        }

        private void HideWindow_Utility()
        {
            // Hide keeps the window object alive, so it can be shown again.
            Hide();
        }
    }
}
