using Melratra.Properties;
using SingleInstanceApplication;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// One instance per user; the splash on its own thread, with the layout and theme choice on a
    /// first start; then the theme and the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set before the main window is made; the main window calls LoadComplete once it has
        /// loaded, which fades the splash and ends its thread.
        /// </summary>
        public static ISplashScreen splashScreen;

        protected override void OnStartup(StartupEventArgs e)
        {
            // A later start hands its arguments to the running instance and ends here.
            if (!ApplicationInstanceManager.CreateSingleInstance("Melratra", e.Args, InstanceStarted))
            {
                Shutdown();
                return;
            }

            base.OnStartup(e);

            bool firstStart = Settings.Default.FirstStart;
            bool startChosen = false;
            ManualResetEvent splashShown = new ManualResetEvent(false);
            ManualResetEvent firstStartAnswered = new ManualResetEvent(false);

            // The splash gets its own thread and dispatcher, so it stays live while this thread
            // builds the main window.
            Thread splashThread = new Thread(() =>
            {
                AnimatedSplashScreenWindow splash = new AnimatedSplashScreenWindow();
                if (firstStart)
                {
                    splash.response += result => { startChosen = result; firstStartAnswered.Set(); };
                    // Closing the splash before Start is read as no choice: the program ends.
                    splash.Closed += (s, a) => firstStartAnswered.Set();
                    splash.SetFirstStart();
                }
                splashScreen = splash;
                splash.Show();
                splashShown.Set();
                // Runs until the fade of LoadComplete shuts this dispatcher down.
                Dispatcher.Run();
            });
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.IsBackground = true;
            splashThread.Start();
            splashShown.WaitOne();

            // Layout and theme chosen on the splash are in the settings once Start is clicked.
            if (firstStart)
            {
                firstStartAnswered.WaitOne();
                if (!startChosen)
                {
                    Shutdown();
                    return;
                }
            }
            splashScreen.AddMessage("Loading");

            // The theme file is applied first and a custom theme file, if one is set, over it.
            Themer.ThemeChange(Settings.Default.ThemeName);
            if (string.IsNullOrWhiteSpace(Settings.Default.CustomThemePath) == false)
                Themer.LoadThemeFromPath(Settings.Default.CustomThemePath);

            MainWindow window = new MainWindow();
            MainWindow = window;
            // The tab lists fill in on Loaded, so a path given on the command line opens after
            // the first render.
            window.ContentRendered += (s, a) => OpenPaths(e.Args);
            window.Show();
        }

        /// <summary>
        /// Raised on a pool thread when a later start has handed over its arguments.
        /// </summary>
        private void InstanceStarted(object sender, InstanceCallbackEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Window window = MainWindow;
                if (window == null) return;
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
                // Toggling Topmost brings the window to the front without leaving it pinned.
                window.Topmost = true;
                window.Topmost = false;
                OpenPaths(e.CommandLineArgs);
            }));
        }

        /// <summary>
        /// Each folder among the arguments opens in a new tab of the first panel; anything that
        /// is not a folder is passed over by AddTab.
        /// </summary>
        private void OpenPaths(string[] args)
        {
            MainWindow window = MainWindow as MainWindow;
            if (window == null || args == null) return;
            foreach (string arg in args)
            {
                string path = arg.Trim('\"');
                if (path.Length == 0) continue;
                window.PanelTabs1.AddTab(path, true);
            }
        }
    }
}
