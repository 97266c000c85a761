/*
 * Applies visual themes by merging XAML resource dictionaries into the application's resources,
 * then recolouring accent brushes from the KeyColor setting. ThemeChange looks up a named theme in
 * the Themes folder beside the entry assembly, while LoadThemeFromPath takes any file. Both copy
 * entries key by key, so keys a theme does not define keep their earlier values. Both call
 * UpdateKeyColor afterwards, so the accent overrides the theme's brushes and blends with the newly
 * loaded background. UpdateWindowColors uses UsesColor to put the system glass brush on inactive
 * tabs when DWM glass is on and ColorPrevalence is 1.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Melratra
{
    public static class Themer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ThemeChange(string themename)
        {
            if (string.IsNullOrWhiteSpace(themename)) return;
            // Acrylic themes, recognised by "acrylic" anywhere in the name in any case, are
            // skipped entirely while the UseAcrylic setting is off.
            if (themename.ToLowerInvariant().Contains("acrylic") && !Properties.Settings.Default.UseAcrylic) return;
            string Position = System.Reflection.Assembly.GetEntryAssembly().Location;
            // Example: theme "Dark" resolves to Themes\Dark\Dark.xaml under the entry assembly's
            // directory; ThemeFolder serves only the missing-file message.
            string toThemeloc = Alphaleonis.Win32.Filesystem.Path.Combine(new string[] { Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(Position), "Themes", themename, themename + ".xaml" });
            string ThemeFolder = Alphaleonis.Win32.Filesystem.Path.Combine(new string[] { Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(Position), "Themes" });

            try
            {
                if (!Alphaleonis.Win32.Filesystem.File.Exists(toThemeloc))
                {
                    MyEventAggregator.TwoMessages(false, "", "Theme \"" + themename + "\" does not exist in " + ThemeFolder + " folder"); return;
                }
                // The file is closed when the try block ends.
                using Stream toThemestream = new StreamReader(toThemeloc).BaseStream;
                // Entries are assigned one by one instead of replacing the dictionary, overwriting
                // matching keys and leaving all others untouched.
                foreach (DictionaryEntry x in (ResourceDictionary)XamlReader.Load(toThemestream))
                {
                    (Application.Current.Resources as ResourceDictionary)[x.Key] = x.Value;
                }
                // Runs after the merge so the key colour wins over theme brushes and the hover
                // blend reads the newly loaded MainBackgroundBrush.
                UpdateKeyColor();
                // For acrylic themes only, a name containing "dark" selects FluentWPF's Dark
                // global theme and any other acrylic name selects Light; the else binds to the
                // inner if.
                if (themename.ToLowerInvariant().Contains("acrylic"))
                    if (themename.ToLowerInvariant().Contains("dark"))
                        SourceChord.FluentWPF.ResourceDictionaryEx.GlobalTheme = SourceChord.FluentWPF.ElementTheme.Dark;
                    else
                        SourceChord.FluentWPF.ResourceDictionaryEx.GlobalTheme = SourceChord.FluentWPF.ElementTheme.Light;

            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or applying is reported and its message kept
                // in LastError; entries copied before the failure stay applied.
                MyEventAggregator.TwoMessages(false, "", "Issue loading custom theme. Reverting to default. Check error in Settings>Debug");
                Properties.Settings.Default.LastError = ex.Message;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateKeyColor()
        {
            // Values shorter than six characters, such as an empty setting or "#FFF", leave the
            // current brushes as they are.
            if (Properties.Settings.Default.KeyColor.Length < 6) return;
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.KeyColor);
                var darkbg = ((SolidColorBrush)Application.Current.Resources["MainBackgroundBrush"]).Color;
                // Each channel is the average of key and background. Example: key #FF0000 over a
                // background of (32, 32, 32) gives (143, 16, 16), since (255 + 32) / 2 truncates
                // to 143.
                var hoverbg = Color.FromRgb((byte)((color.R + darkbg.R) / 2), (byte)((color.G + darkbg.G) / 2), (byte)((color.B + darkbg.B) / 2));
                SolidColorBrush kb= new SolidColorBrush(color);
                SolidColorBrush hlb = new SolidColorBrush(hoverbg);

                // A left-to-right gradient: transparent up to offset 0.8, then the key colour from
                // 0.81 to the right edge, giving a solid strip over roughly the last fifth.
                LinearGradientBrush edge = new LinearGradientBrush();
                edge.StartPoint = new Point(0, 0);
                edge.EndPoint = new Point(1, 0);
                GradientStop st = new GradientStop();
                st.Color = color;
                st.Offset = 0.81;
                edge.GradientStops.Add(st);
                GradientStop inner = new GradientStop();
                // Color is a struct, so st already holds its own opaque copy; clearing alpha here
                // affects only the inner stop.
                color.ScA = 0;
                inner.Color = color;
                inner.Offset = 0.8;
                edge.GradientStops.Add(inner);

                // The accent resources all receive the same brush instance, while
                // HoverItemBackground gets the blended colour.
                Application.Current.Resources["KeyColorBrush"] = kb;
                Application.Current.Resources["ThemeDefaultControlAccent"] = kb;
                Application.Current.Resources["ButtonHoverBrush"] = kb;
                Application.Current.Resources["ActiveFolderBackground"] = kb;
                Application.Current.Resources["FLBBackgroundEdge"] = kb;
                Application.Current.Resources["ContextMenuBorderBrush"] = kb;
                Application.Current.Resources["ToggleOnBrush"] = kb;
                Application.Current.Resources["HoverItemBackground"] = hlb;
                // Assigned last, so FLBBackgroundEdge ends up holding the gradient rather than the
                // solid brush set above.
                Application.Current.Resources["FLBBackgroundEdge"] = edge;
            }
            catch (Exception)
            {
                // Reached when the setting cannot be parsed as a colour or MainBackgroundBrush is
                // missing or not a SolidColorBrush.
                MyEventAggregator.TwoMessages(false, "", "Key Color must be HEX value as RGB or RGBA (example: #FF0000)");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateWindowColors()
        {
            // Both conditions must hold; otherwise TabInactiveBackgroundBrush keeps its theme
            // value.
            bool IsTransparencyEnabled = SystemParameters.IsGlassEnabled && UsesColor;

            if (IsTransparencyEnabled)
            {
                Application.Current.Resources["TabInactiveBackgroundBrush"] = SystemParameters.WindowGlassBrush;
            }
        }

        public static bool UsesColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // Use ColorPrevalence value to determine if color gets used as accent color too
                    string colorPrevalence = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\DWM", "ColorPrevalence", "0").ToString();
                    // A missing value yields the default "0" and so false; any exception while
                    // reading also gives false.
                    return colorPrevalence.Equals("1");
                }
                catch (Exception)
                { return false; }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LoadThemeFromPath(string path)
        {
            // Same merge as ThemeChange, but for any file and without the acrylic handling; errors
            // other than a missing file return false without a message.
            if (string.IsNullOrWhiteSpace(path)) return false ;
            try {
                if (!Alphaleonis.Win32.Filesystem.File.Exists(path))
                {
                    MyEventAggregator.TwoMessages(false, "", "Theme File does not exist: " + path + " folder");
                    return false;
                }
                using Stream toThemestream = new StreamReader(path).BaseStream;
                foreach (DictionaryEntry x in (ResourceDictionary)XamlReader.Load(toThemestream))
                {
                    (Application.Current.Resources as ResourceDictionary)[x.Key] = x.Value;
                }
                UpdateKeyColor();
                return true;
            }
            catch (Exception) { return false; }
        }


    }
}
