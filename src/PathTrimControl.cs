/*
 * Draws a file path on one line, shortened to the width the layout offers, with the folder part in
 * the secondary text brush and the file name in the primary one. MeasureOverride records the
 * offered width, and OnRender passes it with LongPathName to TrimToFit, which returns the two
 * pieces plus their measured width. A first piece equal to "alias" marks a single piece that is
 * drawn alone, which is how names wrapped in square brackets are shown. While trimming, TrimToFit
 * and SimpleEllipsis show the full value as a tooltip when they cut text and clear it when the
 * text fits.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{
    public class PathTrimControl : FrameworkElement
    {
        /// <summary>
        /// Width last offered by MeasureOverride and used by OnRender as the trimming limit; zero
        /// until the first measure pass, and infinite when the parent offers unlimited width, in
        /// which case every path fits whole.
        /// </summary>
        private double controlWidth;
        /// <summary>
        /// Brush for the folder part of a path.
        /// </summary>
        private Brush textcolor1;
        /// <summary>
        /// Brush for the file name and for single-piece text.
        /// </summary>
        private Brush textcolor2;

        /// <summary>
        /// Path to display, empty by default; changes go through OnFolderPathChanged to request a
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty LongPathNameProperty =
            DependencyProperty.Register("LongPathName", typeof(string), typeof(PathTrimControl),
                new UIPropertyMetadata("", OnFolderPathChanged));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PathTrimControl()
        {
            // Both brushes are looked up in the application resources and frozen.
            textcolor1 = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            textcolor2 = (Brush)Application.Current.TryFindResource("TextPrimaryBrush");
            controlWidth = 0;

            textcolor1.Freeze();
            textcolor2.Freeze();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The brushes are looked up again on every render, so a resource swapped at run time
            // shows at the next redraw.
            textcolor1 = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            textcolor2 = (Brush)Application.Current.TryFindResource("TextPrimaryBrush");

            // folder name cannot be null or empty or whitespace
            if (string.IsNullOrWhiteSpace(LongPathName))
                return;

            double w = controlWidth;
            double fs = Properties.Settings.Default.ItemFontSize;
            // trim text
            Tuple<Tuple<string, string>, double> NewLongPathName = TrimToFit(LongPathName, w);

            if (NewLongPathName.Item1.Item1.Length == 0 && NewLongPathName.Item1.Item2.Length == 0)
                return;

            // The "alias" marker means the second piece is the whole text; it covers bracketed
            // names and the name-only result of TrimToFit.
            if (NewLongPathName.Item1.Item1 == "alias") // alias routine
            {
                FormattedText showpath = new FormattedText(NewLongPathName.Item1.Item2, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                           cHelper.TypefaceGlobal, fs, textcolor2, null, TextFormattingMode.Display);
                // cache the point for the text - left aligned vertically center
                double yp = (ActualHeight - showpath.Height) / 2;
                drawingContext.DrawText(showpath, new Point(0, yp));
            }
            else // normal path routine
            {
                // The folder part goes at x = 0 and the name right after it at the folder part's
                // measured width; both share the first piece's height for centring, since font and
                // size are the same.
                FormattedText showthepath1 = new FormattedText(NewLongPathName.Item1.Item1, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                              cHelper.TypefaceGlobal, fs, textcolor1, null, TextFormattingMode.Display);
                FormattedText showthepath2 = new FormattedText(NewLongPathName.Item1.Item2, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                              cHelper.TypefaceGlobal, fs, textcolor2, null, TextFormattingMode.Display);
                // cache the point for the text - left aligned vertically center
                double yp2 = (ActualHeight - showthepath1.Height) / 2;
                drawingContext.DrawText(showthepath1, new Point(0, yp2));
                drawingContext.DrawText(showthepath2, new Point(showthepath1.Width, yp2));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            // Height is the font size times 4/3, so a size of 12 gives 16, whatever height is
            // offered.
            double height = Properties.Settings.Default.ItemFontSize * (4.0 / 3);
            // A constraint of infinite width (a horizontal stack panel, a scroll viewer) asks for
            // the width of the whole path instead.
            controlWidth = constraint.Width;
            if (double.IsInfinity(controlWidth)) return new Size(MeasureString("", LongPathName ?? ""), height);
            return new Size(controlWidth, height);
        }

        /// <summary>
        /// Splits fullpath into folder part and name and shortens them until their combined width
        /// fits constraintwidth, returning the pair and its width. Attempts run in order: the whole
        /// path; the name alone with an ellipsis when ShowFullPath is off or the width is under
        /// 100; the folder with its middle elided; finally the root plus a shortened name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Tuple<Tuple<string, string>, double> TrimToFit(string fullpath, double constraintwidth)
        {
            // A null path yields an empty folder part, "?" as name and width 0.
            if (fullpath == null)
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("", "?"), 0);

            // ALIAS
            if (fullpath.Length > 0 && fullpath.Substring(0, 1) == "[")  // alias name enclosed in [] brackets
            {
                // Drops the first and last characters, so "[Work]" becomes "Work"; the last
                // character is removed whatever it is.
                string alias = fullpath.Substring(1, fullpath.Length - 2);
                alias = SimpleEllipsis(alias, constraintwidth);
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("alias", alias), MeasureString("", alias));
            }

            string filename;
            string root = "";
            try
            {
                filename = Path.GetFileName(fullpath);
            }
            catch
            {
                // When Path.GetFileName throws, the split comes from the cHelperFiles helpers, the
                // reported width is the constraint itself rather than a measurement, and the
                // tooltip is left unchanged.
                return new Tuple<Tuple<string, string>, double>(
                        new Tuple<string, string>(cHelperFiles.ExtractDir(fullpath) + "\\", cHelperFiles.ExtractFilename(fullpath)),
                        constraintwidth);
            }

            string dir = Path.GetDirectoryName(fullpath);
            // GetDirectoryName gives null for a root path; then the whole path, or everything
            // before the name, becomes the folder part.
            if (dir == null)
            {
                if (string.IsNullOrWhiteSpace(filename))
                    dir = fullpath;
                else
                    dir = fullpath.Substring(0, fullpath.Length - filename.Length);// in case what's left is just a drive letter
            }
            // Measured without the trailing separator that is added below when everything fits.
            double totalwidth = MeasureString(dir, filename); // width of whole thing

            // if we can fit everything, we should
            if (totalwidth < constraintwidth)
            {
                ToolTipDisable();
                dir = Path.AddTrailingDirectorySeparator(dir);
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(dir, filename), totalwidth);
            }
            else
            {
                ToolTipEnable();

                // Skip drive letter, take till second slash
                // "C:\ Program Files (x86)" or "\\Device\HarddiskVolume4\"
                if (dir.Length < 3)
                { // this dir is just a C: drive letter
                    root = dir;
                }
                else if (dir.Substring(1, 1).Equals(":"))
                {
                    root = dir.Substring(0, 3);
                }
                else
                {
                    root = dir.Substring(0, 2);
                }

                // if dir contains more than just drive letter
                if (dir.Length > 3)
                {

                    // do not cram "Program Files (x86)" into a tiny space, instead smarten ellipsis
                    if (!Properties.Settings.Default.ShowFullPath || constraintwidth < 100) // 100px
                    {
                        // The tooltip is set after the name is cut: the folder is hidden even when
                        // the name alone fits.
                        filename = SimpleEllipsis(filename, constraintwidth);
                        ToolTipEnable();
                        return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("alias", filename), MeasureString("", filename));
                    }

                    // Splits what follows the root in half: for "C:\Program Files\App" the
                    // remaining 17 characters give leftPart "Program " (8) and rightPart
                    // "Files\App", so the first try is "C:\Program ...Files\App\".
                    string leftPart = dir.Substring(root.Length, ((dir.Length - root.Length) / 2)); // what is left / 2
                    string rightPart = dir.Substring(leftPart.Length + root.Length);
                    leftPart = leftPart.Substring(0, leftPart.Length);
                    int f1 = 0;
                    string x;
                    // Each pass measures root, leftPart, "...", rightPart and a separator followed
                    // by the full name; a failing pass removes one character from the front of
                    // rightPart on odd f1 and from the end of leftPart on even f1, so the gap
                    // grows outward from the middle.
                    while (true)
                    {
                        x = string.Format("{0}{1}...{2}\\", root, leftPart, rightPart);
                        totalwidth = MeasureString(x, filename);
                        if (totalwidth <= constraintwidth)
                        {
                            return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(x, filename), totalwidth);
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(dir)) break;
                            f1++;
                            // else reduce middle string
                            if (f1 % 2 == 0)
                            {
                                if (leftPart.Length > 0)
                                    leftPart = leftPart.Substring(0, leftPart.Length - 1);
                            }
                            else
                            {
                                if (rightPart.Length > 0)
                                    rightPart = rightPart.Substring(1);
                            }
                            // Once both sides are empty the loop ends without measuring the bare
                            // "root...\" form, and root gains "..\" before the name is shortened.
                            if (leftPart.Length == 0 && rightPart.Length == 0)
                            {
                                root += "..\\";
                                break;
                            }
                        }
                    }
                }

                // if we've removed the middle bit of the path it would have to fit if
                // all we have left is the files name and a shortened directory, so we can do that here first
                string filenamewithdots = "";
                // Tries the first i characters plus "..." from length minus 2 down to 1 and stops
                // at the first fit; if none fits the one-character form remains, and a name of two
                // characters or fewer leaves filenamewithdots empty with totalwidth from the last
                // earlier measurement.
                for (int i = filename.Length - 2; i > 0; i--)
                {
                    filenamewithdots = filename.Substring(0, i) + "...";
                    totalwidth = MeasureString(root, filenamewithdots);
                    if (totalwidth <= constraintwidth)
                    {
                        break;
                    }
                }
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(root, filenamewithdots), totalwidth);
            }
        }


        /// <summary>
        /// Returns filename unchanged when it fits, with equal width counting as a fit, and clears
        /// the tooltip; otherwise sets the tooltip and cuts from the end. For "report.docx" it
        /// tries "report.do...", then "report.d..." and so on, keeps "r..." if nothing fits, and
        /// returns "" for names of one or two characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SimpleEllipsis(string filename, double constraintwidth)
        {
            double totalwidth = MeasureString("", filename); // width of whole thing

            // if filename is short enough
            if (totalwidth <= constraintwidth)
            {
                ToolTipDisable();
                return filename;
            }
            else
            {
                ToolTipEnable();
                string filenameshortened = "";
                for (int i = filename.Length - 2; i > 0; i--)
                {
                    filenameshortened = filename.Substring(0, i) + "...";
                    totalwidth = MeasureString("", filenameshortened);
                    if (totalwidth <= constraintwidth)
                    {
                        break;
                    }
                }
                return filenameshortened;
            }
        }


        /// <summary>
        /// Measures the two strings separately and adds the widths, matching how OnRender draws the
        /// pieces side by side; a null first string counts as empty, and the brush has no effect on
        /// width.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double MeasureString(string str1, string str2)
        {
            double fs = Properties.Settings.Default.ItemFontSize;
            if (str1 == null) str1 = "";
            FormattedText t1 = new FormattedText(str1, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                 cHelper.TypefaceGlobal, fs, Brushes.Red, null, TextFormattingMode.Display);
            FormattedText t2 = new FormattedText(str2, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                 cHelper.TypefaceGlobal, fs, Brushes.Red, null, TextFormattingMode.Display);
            return t1.Width + t2.Width;
        }

        /// <summary>
        /// Width of str in bold with the same typeface and size; null counts as empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double MeasureStringBold(string str)
        {
            double fs = Properties.Settings.Default.ItemFontSize;
            if (str == null) str = "";
            FormattedText t = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                cHelper.TypefaceGlobal, fs, Brushes.Red, null, TextFormattingMode.Display);
            t.SetFontWeight(FontWeights.Bold);
            return t.Width;
        }


        public string LongPathName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)GetValue(LongPathNameProperty); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(LongPathNameProperty, value); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // Only a non-blank new value triggers InvalidateVisual here.
            if (args.NewValue == null || string.IsNullOrWhiteSpace(args.NewValue.ToString()))
                return;

            PathTrimControl g = (PathTrimControl)o;
            // The redraw trims against the width kept from the last measure pass.
            g.InvalidateVisual();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToolTipEnable()
        {
            // The tooltip holds the untrimmed value, brackets included for alias names.
            ToolTipService.SetToolTip(this, LongPathName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToolTipDisable()
        {
            ToolTipService.SetToolTip(this, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanStringFit(string str, double w)
        {
            if (str == null)
                return true;
            double fs = Properties.Settings.Default.ItemFontSize;
            FormattedText x = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, 
                                                cHelper.TypefaceGlobal, fs, Brushes.Black, null, TextFormattingMode.Display);
            if (x.Width > w)
                return false;
            else
                return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isInteger(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
    } // class
} // namespace
