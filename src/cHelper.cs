using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// Helpers shared by the panes and controls: walking the visual tree, the last used browser
    /// pane, the program font, path splitting, number and date formatting and the file age colour.
    /// </summary>
    public static class cHelper
    {
        /// <summary>
        /// The browser pane (1 or 2) the user worked in last.
        /// </summary>
        public static int LastUsedBrowser = 1;

        /// <summary>
        /// Splits a name into its digit runs and the text between them; the digit runs are kept
        /// ("Track12b" gives "Track", "12", "b").
        /// </summary>
        public static readonly Regex NumbersRegex = new Regex(@"(\d+)", RegexOptions.Compiled);

        private static string typefaceFont;
        private static Typeface typefaceGlobal;
        private static Typeface typefaceGlobalLight;

        /// <summary>
        /// The program font (Settings.Font) in its normal weight; made again when the setting
        /// changes.
        /// </summary>
        public static Typeface TypefaceGlobal
        {
            get
            {
                UpdateTypefaces();
                return typefaceGlobal;
            }
        }

        /// <summary>
        /// The program font (Settings.Font) in its light weight.
        /// </summary>
        public static Typeface TypefaceGlobalLight
        {
            get
            {
                UpdateTypefaces();
                return typefaceGlobalLight;
            }
        }

        private static void UpdateTypefaces()
        {
            string font = Properties.Settings.Default.Font;
            if (typefaceGlobal != null && font == typefaceFont) return;

            FontFamily family;
            try
            {
                family = string.IsNullOrWhiteSpace(font) ? SystemFonts.MessageFontFamily : new FontFamily(font);
            }
            catch
            {
                family = SystemFonts.MessageFontFamily;
            }

            typefaceGlobal = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            typefaceGlobalLight = new Typeface(family, FontStyles.Normal, FontWeights.Light, FontStretches.Normal);
            typefaceFont = font;
        }

        /// <summary>
        /// The nearest element of type T going up the visual tree from the element (the element
        /// itself included); content elements such as a Run go up the logical tree. Null when there
        /// is none or the element is null.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T) return (T)current;

                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                    current = VisualTreeHelper.GetParent(current);
                else
                    current = LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The item of the list that holds the keyboard focus, or null.
        /// </summary>
        public static ListBoxItem GetFocusedLBI(ListBox lb)
        {
            if (lb == null) return null;

            ListBoxItem lbi = FindAnchestor<ListBoxItem>(Keyboard.FocusedElement as DependencyObject);
            if (lbi == null) return null;
            if (ItemsControl.ItemsControlFromItemContainer(lbi) != lb) return null;
            return lbi;
        }

        /// <summary>
        /// The browser pane that holds the list.
        /// </summary>
        public static FFControl GetFFControlFromLB(ListBox lb)
        {
            return FindAnchestor<FFControl>(lb);
        }

        /// <summary>
        /// Notes which browser pane (1 for myFFControl1, 2 for myFFControl2) the list belongs to
        /// and returns it; 0, leaving LastUsedBrowser as it was, for a list outside both panes.
        /// </summary>
        public static int SetLastUsedBrowser(ListBox lb)
        {
            FFControl ff = GetFFControlFromLB(lb);
            if (ff == null) return 0;

            if (ff.Name == "myFFControl1") LastUsedBrowser = 1;
            else if (ff.Name == "myFFControl2") LastUsedBrowser = 2;
            else return 0;

            return LastUsedBrowser;
        }

        /// <summary>
        /// A path as its root and its folder names: "C:\a\b" gives "C:\", "a", "b"; a network path
        /// "\\server\share\a" gives "\\", "server", "share", "a". Path.Combine of the list gives
        /// the path back. Null for an empty path.
        /// </summary>
        public static List<string> SplitPathIntoArray(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;

            List<string> nodes = new List<string>();
            string p = path.Trim().Replace('/', '\\');

            if (p.StartsWith(@"\\"))
            {
                nodes.Add(@"\\");
                p = p.Substring(2);
            }
            else if (p.Length >= 2 && p[1] == ':')
            {
                nodes.Add(p.Substring(0, 2) + "\\");
                p = p.Substring(2);
            }
            else if (p.StartsWith(@"\"))
            {
                nodes.Add(@"\");
            }

            foreach (string part in p.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                nodes.Add(part);

            return nodes;
        }

        /// <summary>
        /// A number given as text, rounded to at most the given decimals ("2.8000001" with 2 gives
        /// "2.8"). Text that is no number comes back as it is.
        /// </summary>
        public static string FormatToXDecimals(string number, int decimals)
        {
            double d;
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                && !double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return number;

            return Math.Round(d, decimals).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// How long ago the date was, short. FileAgeType "days" gives whole days ("0 d", "12 d");
        /// otherwise ("var") the unit follows the age: "now", "5 min", "3 h", "12 d", "4 mo", "2 y".
        /// </summary>
        public static string ConvertToFileDateRelative(DateTime date)
        {
            TimeSpan age = DateTime.Now - date;
            if (age < TimeSpan.Zero) age = TimeSpan.Zero;

            if (Properties.Settings.Default.FileAgeType == "days")
                return (int)age.TotalDays + " d";

            if (age.TotalMinutes < 1) return "now";
            if (age.TotalHours < 1) return (int)age.TotalMinutes + " min";
            if (age.TotalDays < 1) return (int)age.TotalHours + " h";
            if (age.TotalDays < 31) return (int)age.TotalDays + " d";
            if (age.TotalDays < 365) return (int)(age.TotalDays / 30.44) + " mo";
            return (int)(age.TotalDays / 365.25) + " y";
        }

        // Ages in days that get evenly spaced hues, as in the settings' gradient.
        private static readonly double[] FileAgeSteps = { 0, 1, 7, 30, 365, 1800 };

        /// <summary>
        /// The colour of a file date: the hue goes from red for now through yellow, green and cyan
        /// to blue at 1800 days and older (steps at 1, 7, 30 and 365 days), with the saturation and
        /// lightness of the FileAgeSaturation and FileAgeLuma settings (0 to 1).
        /// </summary>
        public static Color ConvertToFileColor(DateTime date)
        {
            double days = (DateTime.Now - date).TotalDays;
            if (days < 0) days = 0;

            double t = 1;
            for (int i = 1; i < FileAgeSteps.Length; i++)
            {
                if (days < FileAgeSteps[i])
                {
                    double part = (days - FileAgeSteps[i - 1]) / (FileAgeSteps[i] - FileAgeSteps[i - 1]);
                    t = (i - 1 + part) / (FileAgeSteps.Length - 1);
                    break;
                }
            }

            double s = Math.Max(0, Math.Min(1, Properties.Settings.Default.FileAgeSaturation));
            double l = Math.Max(0, Math.Min(1, Properties.Settings.Default.FileAgeLuma));
            return ColorFromHsl(t * 240, s, l);
        }

        private static Color ColorFromHsl(double hue, double s, double l)
        {
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            double h = hue / 60;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double r = 0, g = 0, b = 0;
            if (h < 1) { r = c; g = x; }
            else if (h < 2) { r = x; g = c; }
            else if (h < 3) { g = c; b = x; }
            else if (h < 4) { g = x; b = c; }
            else if (h < 5) { r = x; b = c; }
            else { r = c; b = x; }
            double m = l - c / 2;
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }

        /// <summary>
        /// The colour as six hex digits, "RRGGBB".
        /// </summary>
        public static string ColorToHexString(Color c)
        {
            return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Maps the value from the range inLow..inHigh onto outLow..outHigh; an empty input range
        /// gives the middle of the output range.
        /// </summary>
        public static double Remap(double value, double inLow, double inHigh, double outLow, double outHigh)
        {
            if (inHigh == inLow) return (outLow + outHigh) / 2;
            return outLow + (value - inLow) * (outHigh - outLow) / (inHigh - inLow);
        }

        public static double Distance(Point a, Point b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>
        /// The list of changes shown after an update: the embedded Melratra.changes.txt when the
        /// build carries one, otherwise the new version number.
        /// </summary>
        public static string LoadChangesLog()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream("Melratra.changes.txt"))
                {
                    if (stream != null)
                        using (StreamReader reader = new StreamReader(stream))
                            return reader.ReadToEnd();
                }
            }
            catch
            {
            }
            return "Updated to version " + assembly.GetName().Version + ".";
        }
    }
}
