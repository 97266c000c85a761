/*
 * Displays either a file or folder name shortened to fit the width the layout offers, or, for
 * files ending in .2do or .2dx, the wrapped text read from that file. Setting LongFolderName or
 * LongFileName derives FileName and requests a new measure. MeasureOverride then trims FileName,
 * rebuilds the text block's inlines through Boldify and reports the measured size. Note files go
 * through OpenAsToDo instead, which fills the text block asynchronously and sets isToDo; after
 * that, measuring returns the text block's own desired size.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{
    public class FileNameControl2 : UserControl
    {
        /// <summary>
        /// The control's only child. Every measure pass outside note mode replaces its Text or
        /// Inlines.
        /// </summary>
        private readonly TextBlock textBlock;
        bool completed;
        bool isRestarted;

        public static readonly DependencyProperty LongFolderNameProperty = DependencyProperty.Register(
            nameof(LongFolderName), typeof(string), typeof(FileNameControl2),
            new UIPropertyMetadata(string.Empty, OnFolderPathChanged));

        /// <summary>
        /// Set by OpenAsToDo once a note is loaded, and cleared when LongFileName changes to any
        /// other extension. While it is true, MeasureOverride skips trimming and formatting.
        /// </summary>
        public bool isToDo;

        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register(
            nameof(LongFileName), typeof(string), typeof(FileNameControl2),
            new UIPropertyMetadata(string.Empty, OnPathChanged));

        public FileNameControl2()
        {
            completed = true;
            isRestarted = false;
            isToDo = false;

            textBlock = new TextBlock();
            textBlock.SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
            TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
            textBlock.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");

            // Becomes the UserControl's content, which is what base.MeasureOverride measures.
            AddChild(textBlock);
        }



        protected override Size MeasureOverride(Size constraint)
        {
            // Measures the text block first, so in note mode its DesiredSize already reflects the
            // wrapped file text.
            base.MeasureOverride(constraint);
            // An empty result returns a zero size before Boldify, which needs at least one
            // character.
            var trimmed = TrimToFit(FileName, constraint);
            // check if string is empty
            if (trimmed.Item1.Length == 0)
                return new Size(0d, 0d);

            // In note mode the text block already holds the file content, so its own measurement
            // is reported. A height under one unit counts as nothing laid out yet.
            if (isToDo)
            {
                if (textBlock.DesiredSize.Height < 1d)
                    return new Size(0d, 0d);
                // else return the current measurement of the text block
                var oldSize = new Size(textBlock.DesiredSize.Width, textBlock.DesiredSize.Height);
                return oldSize;
            }
            // The returned size comes from the plain-text measurement of the trimmed name, not
            // from the formatted inlines.
            Boldify(trimmed.Item1);
            return trimmed.Item2;
        }

        /// <summary>
        /// Text strictly narrower than the constraint is kept as it is. Otherwise GetTrimmedPath
        /// shortens FileName, not the path argument, and the result is measured again.
        /// </summary>
        private Tuple<string, Size> TrimToFit(string path, Size constraint)
        {
            if (path == null)
                path = string.Empty;

            var size = MeasureString(path);
            if (size.Width < constraint.Width)
            {
                //path does not need to be trimmed
                return new Tuple<string, Size>(path, size);
            }
            else
            {
                path = GetTrimmedPath(constraint.Width, FileName);
                size = MeasureString(path);
                return new Tuple<string, Size>(path, size);
            }
        }

        /// <summary>
        /// Uses the same Segoe UI face and ItemFontSize setting as CanStringFit, so both agree on
        /// widths. The brush does not affect the size.
        /// </summary>
        private Size MeasureString(string str)
        {
            var fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            var formattedText = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new System.Windows.Media.Typeface("Segoe UI"), fontSize, System.Windows.Media.Brushes.Red, null, TextFormattingMode.Display);
            return new Size(formattedText.Width, formattedText.Height);
        }


        /// <summary>
        /// Folder path.
        /// </summary>
        public string LongFolderName
        {
            get => (string)GetValue(LongFolderNameProperty);
            set => SetValue(LongFolderNameProperty, value);
        }



        /// <summary>
        /// For "C:\data\reports" FileName becomes "reports". For a root such as "C:\" the last
        /// segment is empty, so the whole path is shown.
        /// </summary>
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl2)o;
            control.FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(control.LongFolderName);

            if (string.IsNullOrWhiteSpace(control.FileName))
                control.FileName = control.LongFolderName;

            // rely on WPF instead of firing and redundant resize request
            control.InvalidateMeasure();
        }


        public string LongFileName
        {
            get => (string)GetValue(LongFileNameProperty);
            set => SetValue(LongFileNameProperty, value);
        }

        public string FileName { get; set; }

        public string ToDoContent { get; set; }


        /// <summary>
        /// For "notes\plan.2do" FileName becomes "plan". For ".2do" the name without extension is
        /// empty, so the extension itself is shown. When both are empty, the raw value is used.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl2)o;
            var fileExt = Alphaleonis.Win32.Filesystem.Path.GetExtension(control.LongFileName);
            var fileNameNoExt = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(control.LongFileName);
            if (!string.IsNullOrWhiteSpace(fileNameNoExt))
            {
                control.FileName = fileNameNoExt;
            }
            else
            {
                //path is invalid, show it just as it is
                if (!string.IsNullOrWhiteSpace(fileExt))
                    control.FileName = fileExt;
                else
                    control.FileName = control.LongFileName;
            }

            bool special = false;
            if (fileExt != null)
            {
                // The comparison is case-sensitive, so ".2DO" is shown as an ordinary name.
                if (fileExt == ".2do" || fileExt == ".2dx")
                {
                    special = true;

                }
            }
            if (special)
                control.OpenAsToDo(fileExt == ".2dx");
            else
            {
                // An ordinary name clears the note state a recycled container may still hold;
                // rely on WPF instead of firing and redundant resize request
                control.isToDo = false;
                control.InvalidateMeasure();
            }

        }



        /// <summary>
        /// Started without awaiting from the property callback. The file is read asynchronously,
        /// its text replaces the display, and the enclosing ListBoxItem gets a border colour that
        /// differs between .2dx and .2do. Any exception, such as a failed read, is swallowed:
        /// isToDo keeps its earlier value while wrapping stays on.
        /// </summary>
        public async void OpenAsToDo(bool ToDoX)
        {
            try
            {

                textBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
                using (var fileContent = new System.IO.StreamReader(LongFileName))
                {
                    var Contents = await fileContent.ReadToEndAsync();
                    var content = Contents;
                    ToDoContent = content;
                    textBlock.Text = ToDoContent;
                }

                ListBoxItem parent = Melratra.cHelper.FindAnchestor<ListBoxItem>(this);
                if (ToDoX)
                    parent.BorderBrush = (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#ccd8d85b"));
                else
                    parent.BorderBrush = (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#ccfefe43"));
                // Set only after the text and border are in place, so a measure pass before this
                // point still takes the trimming path.
                isToDo = true;
            }
            catch
            {


            }
        }

        /// <summary>
        /// When the name has been shortened, the tooltip shows the full, untrimmed FileName.
        /// </summary>
        private void ToolTipEnable()
        {
            ToolTipService.SetToolTip(this, FileName);
        }

        private void ToolTipDisable()
        {

            ToolTipService.SetToolTip(this, null);

        }

        /// <summary>
        /// Drops one trailing character per pass until the text fits, then replaces the last two
        /// remaining characters with "..". If "Quarterly" fits only as "Quarter", the result is
        /// "Quart..". Text of zero or one character is returned as it is. The tooltip is switched
        /// only here, so a name that TrimToFit keeps unchanged leaves the tooltip as it was.
        /// </summary>
        private string GetTrimmedPath(double width, string mytext)
        {

            if (mytext == "") return "";
            String temporaryResult = "";
            if (CanStringFit(mytext, width))
            {
                ToolTipDisable();
                return mytext;
            }
            else
            {
                ToolTipEnable();
                while (CanStringFit(mytext, width) == false)
                {
                    mytext = mytext.Substring(0, mytext.Length - 1);
                }
                if (mytext.Length < 2)
                    return mytext;
                mytext = mytext.Substring(0, mytext.Length - 2) + "..";
                return mytext;
            }
        }

        /// <summary>
        /// Return true, if <paramref name="str"/> fits into the <paramref name="w"/>
        /// </summary>
        public bool CanStringFit(string str, double w)
        {
            // A null string counts as fitting. A width exactly equal to w also fits, because only
            // a larger width fails.
            if (str == null)
                return true;

            var fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            var formattedText = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new System.Windows.Media.Typeface("Segoe UI"), fontSize, System.Windows.Media.Brushes.Black, null, TextFormattingMode.Display);
            var Wyraz = formattedText;
            if (Wyraz.Width > w)
                return false;

            return true;
        }
        /// <summary>
        /// True only when every character is an ASCII digit, which also makes it true for the empty
        /// string.
        /// </summary>
        private bool isInteger(string str)
        {
            foreach (char t in str)
                if (t < '0' || t > '9')
                    return false;
            return true;

        }

        /// <summary>
        /// Names starting with "_" or "." are shown whole, using FileName rather than the trimmed
        /// text. Other names are split around digit runs. For "IMG_0042b" the parts are "IMG_",
        /// "0042" and "b", and "0042" is set in bold one unit smaller than ItemFontSize.
        /// </summary>
        private void Boldify(string fName)
        {
            if (fName.Substring(0, 1) == "_" || fName.Substring(0, 1) == ".")
            {
                // names that begin with underscore or point are styled differently
                textBlock.Text = "";
                var italic = new System.Windows.Documents.Italic();
                italic.Inlines.Add(FileName);
                textBlock.Inlines.Add(italic);
                return;
            }

            // Clearing Text below also removes the inlines from the previous pass, so repeated
            // measures do not stack content.
            var fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            // reset the previous text
            textBlock.Text = "";


            // split up continous sequences of DIGIT CHARS [0-9] for proper inline formatting
            if (fName != null)
            {
                // The parts are collected in a nested TextBlock, which is added to the outer block
                // as a single inline.
                System.Windows.Controls.TextBlock container = new System.Windows.Controls.TextBlock();

                // regex to chop up DIGIT SEQUENCES
                string[] substrings = System.Text.RegularExpressions.Regex.Split(fName, "([0-9]+)");
                // Because the pattern has a capture group, Regex.Split keeps the digit runs. A
                // name that begins with a digit yields a leading empty string, which is skipped.
                foreach (var st in substrings)
                {
                    // skip empty strings
                    if (!string.IsNullOrEmpty(st))
                    {
                        // A digit run too long for a long fails to parse and is shown as plain
                        // text.
                        long res = 0;
                        // use built-in parse function, parse string into integer, function returns boolean success value
                        bool success = long.TryParse(st, out res);
                        if (success)
                        {
                            var textBold = new System.Windows.Documents.Bold();
                            textBold.FontSize = fontSize - 1;
                            textBold.Inlines.Add(st);
                            container.Inlines.Add(textBold);
                        }
                        else // if it is not a number, simply append to text with default style
                        {
                            string appendStr = st;
                            var textDefault = new System.Windows.Documents.Run(appendStr);
                            container.Inlines.Add(textDefault);
                        }

                    }
                }
                // fold into main textbox
                textBlock.Inlines.Add(container);
            }


        }
    }
}
