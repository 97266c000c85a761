/*
 * Shows a file or folder name in a grid that holds two children: a name text block, and a date
 * text block bound to FileDateDate on the DataContext. Setting LongFileName or LongFolderName
 * derives the shared FileName. For .2do and .2dx files, setting LongFileName instead reads the
 * file's text into the name block and colors the enclosing ListBoxItem's border. MeasureOverride2
 * measures FileName in Segoe UI at the configured item font size. It trims the name with ".." to
 * fit the width, switching a tooltip on or off, and then rebuilds the inlines so digit runs appear
 * bold.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Diagnostics;
using System.IO;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Runtime.InteropServices;

using Alphaleonis.Win32;

namespace Melratra
{
    public class FileNameControl3 : System.Windows.Controls.Grid
    {
        private Stopwatch sw1 = new Stopwatch();
        public TextBlock textBlock = new TextBlock();
        private bool completed = true;
        private bool isRestarted = false;
        double h = Melratra.Properties.Settings.Default.ItemHeight;
        /// <summary>
        /// Set to 45 whenever a folder path is assigned; stays 0 for controls that only receive
        /// file names.
        /// </summary>
        double MarginForFolderDate = 0;
        public TextBlock textBlockDate = new TextBlock();
    

        /// <summary>
        /// The default is the empty string, and each change runs OnFolderPathChanged to recompute
        /// FileName.
        /// </summary>
        public static readonly DependencyProperty LongFolderNameProperty =
            DependencyProperty.Register("LongFolderName", typeof(string), typeof(FileNameControl3),
                new UIPropertyMetadata("", new PropertyChangedCallback(OnFolderPathChanged)));
        /// <summary>
        /// Becomes true only after a note file has been read successfully; measurement then reports
        /// the wrapped text block's size instead of the trimmed name.
        /// </summary>
        public bool isToDo = false;
        /// <summary> constructor of the class FileNameControl3. </summary>
        public FileNameControl3()
        {
            textBlock.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            // A binding with only a path resolves against the inherited DataContext, so the date
            // text comes from the item's FileDateDate property.
            Binding myBinding = new Binding();
            myBinding.Path = new PropertyPath("FileDateDate");
            textBlockDate.SetBinding(TextBlock.TextProperty, myBinding);
            ClipToBounds = false;
            this.Children.Add(textBlock);
            this.Children.Add(textBlockDate);
        }


        protected Size MeasureOverride2(Size constraint)
        {
           
            // Measuring the children first fills in textBlock.DesiredSize, which the note branch
            // below reads.
            base.MeasureOverride(constraint);

            Tuple<string, Size> myTuple = TrimToFit(FileName, constraint);

            // TrimToFit turns a null FileName into "", so a missing name takes no space, and
            // Boldify never sees an empty string.
            if (myTuple.Item1.Length == 0)
            {
                return new Size(0, 0);
            }


            if (isToDo)
            {
                
                // A text block that has no text yet, or no measured height, collapses the control
                // to zero rather than reporting a zero-height strip.
                if (textBlock.DesiredSize.Height < 1)
                {
                    return new Size(0, 0);
                }
                Size mySize = new Size(textBlock.DesiredSize.Width, textBlock.DesiredSize.Height);
                return mySize;
            }
            else
            {
                // Rebuilds the inlines from the trimmed name; the returned size is the measured
                // size of the trimmed text and ignores the bold digit runs.
                Boldify(myTuple.Item1);
            }
            return myTuple.Item2;
        }

        private Tuple<string, Size> TrimToFit(string path, Size constraint)
        {
            if (path == null)
                path = "";

            Size mySize = MeasureString(path);

            // The comparison is strict, so a name exactly as wide as the constraint still goes
            // through GetTrimmedPath, which returns it unchanged. An infinite width always takes
            // this branch.
            if (mySize.Width < constraint.Width)
            {
                return new Tuple<string, Size>(path, mySize);
            }

            // Trims the null-checked path, so a null FileName is trimmed as an empty name.
            path = GetTrimmedPath(constraint.Width, path);
            mySize = MeasureString(path);
            return new Tuple<string, Size>(path, mySize);
        }

        private Size MeasureString(string str)
        {
            // Uses the same typeface, font size and formatting mode as CanStringFit, so the
            // measured width agrees with the fit test; the brush has no effect on size.
            double size = Melratra.Properties.Settings.Default.ItemFontSize;
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                str,
                CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Red,
                null, System.Windows.Media.TextFormattingMode.Display);

            return new Size(formattedText.Width, formattedText.Height);
        }

        public string LongFolderName
        {
            get { return (string)GetValue(LongFolderNameProperty); }
            set
            {
                SetValue(LongFolderNameProperty, value);
            }
        }

        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            FileNameControl3 myFileNameControl = (FileNameControl3)o;
            // For "C:\Data\Reports" this gives "Reports"; when no name segment results, the whole
            // value is shown instead.
            myFileNameControl.FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(myFileNameControl.LongFolderName);
            if (string.IsNullOrWhiteSpace(myFileNameControl.FileName))
                myFileNameControl.FileName = myFileNameControl.LongFolderName;

            myFileNameControl.MarginForFolderDate = 45;
           
        }

        public static readonly DependencyProperty LongFileNameProperty =
             DependencyProperty.Register("LongFileName", typeof(string), typeof(FileNameControl3), 
                new UIPropertyMetadata("", new PropertyChangedCallback(OnPathChanged))
             );

        public string LongFileName
        {
            get { return (string)GetValue(LongFileNameProperty); }
            set {
                SetValue(LongFileNameProperty, value);
                
            }
        }

        /// <summary>
        /// This is a plain field-backed property with no change notification, so assigning it does
        /// not by itself invalidate measurement.
        /// </summary>
        string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        string _ToDoContent;
        public string ToDoContent
        {
            get { return _ToDoContent; }
            set { _ToDoContent = value; }
        }

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {

            FileNameControl3 myFileNameControl = (FileNameControl3)o;
            // Shows the full value at once; both branches below replace it, and for note files
            // that happens only after the asynchronous read finishes.
            myFileNameControl.textBlock.Text = myFileNameControl.LongFileName;
            string myExtension = Alphaleonis.Win32.Filesystem.Path.GetExtension(myFileNameControl.LongFileName);
            // For "report.final.txt" the name is "report.final". For ".gitignore" the name part is
            // empty and the extension is ".gitignore", so the extension becomes FileName.
            string myFileNameWithoutExtension = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(myFileNameControl.LongFileName);
            if (!string.IsNullOrWhiteSpace(myFileNameWithoutExtension))
            {
                myFileNameControl.FileName = myFileNameWithoutExtension;     
            }
            else
            {          
                if (!string.IsNullOrWhiteSpace(myExtension))
                    myFileNameControl.FileName = myExtension;
                else 
                    myFileNameControl.FileName = myFileNameControl.LongFileName;       
            }

            bool ToDoX = false;
            // The comparison is case-sensitive, so ".2DO" is treated as an ordinary name.
            if (myExtension != null)
                if (myExtension == ".2do" || myExtension == ".2dx")
                    ToDoX = true;
            if (ToDoX)
                myFileNameControl.OpenAsToDo(myExtension == ".2dx");
            else 
            {
                // An ordinary name clears the note state a recycled container may still hold.
                myFileNameControl.isToDo = false;
                myFileNameControl.textBlock.Text = myFileNameControl.FileName;
            }
        }

        /// <summary>
        /// Because the method is async void, the caller continues once the read starts. Any
        /// exception, such as an unreadable file or no ListBoxItem ancestor, is swallowed, which
        /// leaves wrapping on and isToDo unchanged. A .2dx file gets a different border brush from
        /// a .2do file.
        /// </summary>
        public async void OpenAsToDo(bool ToDoX)
        {
            try
            {
                this.textBlock.TextWrapping = TextWrapping.Wrap;

                using (StreamReader sr = new StreamReader(LongFileName))
                {
                    string strFileContent = await sr.ReadToEndAsync();
                    ToDoContent = strFileContent;
                    this.textBlock.Text = ToDoContent;
                }
                var myListBoxItem = cHelper.FindAnchestor<ListBoxItem>(this);

                if (ToDoX)
                    myListBoxItem.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#ccd8d85b");
                else
                    myListBoxItem.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#ccfefe43");
                this.isToDo = true;
            }
            catch
            {

            }
        }

        private void ToolTipEnable()
        {
            // Shows the untrimmed FileName while the visible text is shortened.
            ToolTipService.SetToolTip(this, this.FileName);
        }

        private void ToolTipDisable()
        {
            ToolTipService.SetToolTip(this, null);
        }

        /// <summary>
        /// Removes one trailing character at a time until the text fits, then replaces the last two
        /// kept characters with "..". For example, if "Quarterly" fits only as "Quarte", the result
        /// is "Quar..".
        /// </summary>
        private string GetTrimmedPath(double width, string mytext)
        {
            if (mytext == "")
                return "";

            string result = "";
          


            // A name that already fits clears any tooltip left over from an earlier, narrower
            // layout.
            if (CanStringFit(mytext, width))
            {
               
                ToolTipDisable();
                return mytext;
            }

            ToolTipEnable();

            while (!CanStringFit(mytext, width))
            {
                mytext = mytext.Substring(0, mytext.Length - 1);
            }

            // Math.Max covers kept text shorter than two characters: a single fitting "A" becomes
            // "..".
            mytext = mytext.Substring(0, Math.Max(0, mytext.Length - 2)) + "..";

            return mytext;
        }

        /// <summary>
        /// A width equal to the limit counts as fitting, and a null string always fits.
        /// </summary>
        public bool CanStringFit(string str, double w)
        {
            if (str == null) return true;
            double size = Melratra.Properties.Settings.Default.ItemFontSize;
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                str, 
                CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Black,
                null, System.Windows.Media.TextFormattingMode.Display);

            // if the rendered text is wider than availableWidth
            if (formattedText.Width > w)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every character is an ASCII digit, so the empty string also
        /// returns true.
        /// </summary>
        private bool isInteger(string str)
        {
            foreach (char c in str)
                if (c < '0' || c > '9')
                    return false;
            return true;
        }

        private void Boldify(string fName)
        {

            // Names starting with an underscore or a dot are shown whole in italics from FileName,
            // not from the trimmed fName.
            if (fName.Substring(0, 1) == "_" || fName.Substring(0, 1) == ".")
            {
                textBlock.Text = "";
                Italic myItalic = new Italic();
                myItalic.Inlines.Add(FileName);
                textBlock.Inlines.Add(myItalic);
            }
            else
            {
                double size = Melratra.Properties.Settings.Default.ItemFontSize;
                // Clearing Text also removes the inlines from the previous pass, so repeated
                // measuring does not stack copies.
                textBlock.Text = "";
                if (fName != null)
                {
                    TextBlock myTextBlock = new TextBlock();
                    // The capturing group keeps the digit runs in the result: "track12b" splits
                    // into "track", "12" and "b". Empty pieces at the edges are skipped below.
                    var parts = Regex.Split(fName, "([0-9]+)");

                    foreach (var str in parts)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            long i = 0;
                            // A run of digits too long for Int64 fails to parse and is shown as
                            // plain text rather than bold.
                            bool isInteger = Int64.TryParse(str, out i);

                            if (isInteger)
                            {
                                Bold myBold = new Bold();
                                // Bold digits are set one point smaller than the item font to
                                // offset their heavier weight.
                                myBold.FontSize = size - 1;
                                myBold.Inlines.Add(str);
                                myTextBlock.Inlines.Add(myBold);
                            }
                            else
                            {
                                myTextBlock.Inlines.Add(new System.Windows.Documents.Run(str));
                            }
                        }
                    }
                    // The inner text block is added as an inline, so the bold and plain runs
                    // render inside the outer text block.
                    textBlock.Inlines.Add(myTextBlock);
                }
            }
        }
    }
}
