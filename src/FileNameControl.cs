using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{


	public partial class FileNameControl : UserControl
	{

		private readonly TextBlock textBlock;
		public static readonly DependencyProperty LongFolderNameProperty = DependencyProperty.Register("LongFolderName", typeof(string), typeof(FileNameControl), new UIPropertyMetadata(String.Empty, OnFolderPathChanged));
		bool completed = true;
		bool isRestarted = false;
		public bool isToDo = false;

		public FileNameControl ()
		{

            // Configure control appearance
			textBlock = new TextBlock ();
			textBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
			TextOptions.SetTextFormattingMode (textBlock, TextFormattingMode.Display);
			textBlock.FontFamily = new FontFamily ("Segoe UI");
			// Add the text control to the rendering visual tree
			this.AddChild(textBlock);

		}

        // Measures the displayed name; to-do items take the size of their text block, other names are rendered with emphasis
		protected override Size MeasureOverride (Size constraint)
		{
			base.MeasureOverride (constraint);
			Tuple<string, Size> result = TrimToFit (FileName, constraint);
			// An empty name takes no space, and Boldify is skipped because it cannot handle an
			// empty string.
			if (result.Item1.Length == 0) return new Size(0, 0);
			// This reads the instance field, which only OpenAsToDo sets after the file has been
			// read; until then a to-do item is drawn like a plain name.
			if (isToDo)
			{
                // Before OpenAsToDo has set any text the block measures under one pixel high, so
                // the item collapses until the note is loaded.
                if (textBlock.DesiredSize.Height < 1) return new Size(0, 0);
				return new Size (textBlock.DesiredSize.Width, textBlock.DesiredSize.Height);
			}
			else
			{
				Boldify(result.Item1);
				return result.Item2;
			}
		}

        // Returns the name unchanged if it fits the constrained width, otherwise a trimmed version, together with its measured size
		private Tuple<string,Size> TrimToFit (string path, Size constraint)
		{
			if (path == null)
			{
				path = "";
			}
			// Check to see if constrained width is less than actual measured width; exit or go
			Size pathSize = MeasureString (path);
			// The comparison is strict, so a name exactly as wide as the constraint is still
			// trimmed.
			if (pathSize.Width < constraint.Width)
			{
				return new Tuple<string, Size>(path, pathSize);
			}

			// This trims FileName rather than the path argument, which differ only when FileName
			// is null.
			path = GetTrimmedPath (constraint.Width, FileName);

			pathSize = MeasureString (path);
			return new Tuple<string, Size> (path, pathSize);
		}

        // Measure the string based on a FormattedText object to get the size of the string is rendering
		private Size MeasureString (string str)
		{
            double fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            var textSearcher = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontSize, Brushes.Red, null, TextFormattingMode.Display);
            return new Size (textSearcher.Width, textSearcher.Height);
		}

        // Full path of the folder whose name is displayed
		public string LongFolderName {
			get { return (string)GetValue(LongFolderNameProperty); }
			set {
				SetValue(LongFolderNameProperty, value);
			}
		}

        // When LongFolderName changes, take the folder name from it and remeasure
		private static void OnFolderPathChanged (DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			FileNameControl fileName = (FileNameControl)o;
			fileName.FileName = Path.GetFileName(fileName.LongFolderName);
			// A root such as "C:\" has no file name part, so the whole path is shown instead.
			if (string.IsNullOrWhiteSpace(fileName.FileName)) fileName.FileName = fileName.LongFolderName;
			fileName.InvalidateMeasure();
		}

		public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register("LongFileName", typeof (string), typeof (FileNameControl), new UIPropertyMetadata(String.Empty, OnPathChanged));
		public string LongFileName
		{
			get { return (string) GetValue(LongFileNameProperty);}
			set { SetValue(LongFileNameProperty, value);}
		}
		public string FileName { get; set; }

		public string ToDoContent { get; set; }

        // When LongFileName changes, set the displayed file name; to-do files are opened with OpenAsToDo to display their contents, others are remeasured
		private static void OnPathChanged (DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			FileNameControl fileName = (FileNameControl) o;
			string ext = Path.GetExtension(fileName.LongFileName);
			string nAme = Path.GetFileNameWithoutExtension(fileName.LongFileName);
			if(!string.IsNullOrWhiteSpace( nAme))
			{
				fileName.FileName = nAme;
			}
			else
			{
				// A name such as ".gitignore" has an empty base name, so the extension itself
				// becomes the displayed name.
				if (!string.IsNullOrWhiteSpace( ext)) fileName.FileName = ext;
				else fileName.FileName = fileName.LongFileName;
			}

			bool isToDo = false;
			// The comparison is case-sensitive, so ".2DO" is shown as an ordinary name.
			if (ext != null) if (ext == ".2do" || ext == ".2dx") isToDo = true;
			if (isToDo) fileName.OpenAsToDo(ext == ".2dx");
			// An ordinary name clears the note state a recycled container may still hold.
			else { fileName.isToDo = false; fileName.InvalidateMeasure(); }
		}

        // Reads the text of the file into the control and colours the border of the containing list item
		public async void OpenAsToDo (bool ToDoX)
		{
			try
			{
				textBlock.TextWrapping = TextWrapping.Wrap;
				string text;
				using (StreamReader reader = new StreamReader(LongFileName))
				{
					{
						// Execution continues on the UI thread after the await, so setting
						// textBlock.Text below is allowed.
						ToDoContent = text = await reader.ReadToEndAsync();
					}
					textBlock.Text = ToDoContent;
				}
				// The ancestor lookup happens after the await, by which time the control is
				// normally inside its ListBoxItem.
				ListBoxItem MyLBI = Melratra.cHelper.FindAnchestor<ListBoxItem>(this);
				if (ToDoX) MyLBI.BorderBrush = (Brush)(new BrushConverter().ConvertFrom("#ccd8d85b"));
				else MyLBI.BorderBrush = (Brush)(new BrushConverter().ConvertFrom("#ccfefe43"));
				isToDo = true;
                
			}
			catch { }
		}

        // Shorten a file name with ellipses
		private void ShortenIt2(double width, string mytext)
		{
			Task.Factory.StartNew(() =>
			{
				string t = null;
				while (t==null) t = GetTrimmedPath(width, mytext);
				Dispatcher.BeginInvoke((Action) (() => { textBlock.Text = t;
				Boldify(t);
				}), DispatcherPriority.Background, new object[] { });
			}).ContinueWith(task => completed=true);
		}

        // Trims a name to the width, ending it with ".." when it does not fit; the tooltip then shows the whole name
		private string GetTrimmedPath(double width, string mytext)
		{
			if (mytext == "") return "";
			if (CanStringFit(mytext, width))
			{
				ToolTipDisable();
				return mytext;
			}
			ToolTipEnable();
			while (!CanStringFit(mytext, width))
				mytext = mytext.Substring(0, mytext.Length - 1);
			if (mytext.Length < 2) return mytext;
			return mytext.Substring(0, mytext.Length - 2) + "..";
		}

        // Enables tooltips
		void ToolTipEnable()
		{
			ToolTipService.SetToolTip (this, FileName);
		}

        // Disables tooltips
		void ToolTipDisable()
		{
			ToolTipService.SetToolTip(this, null);
		}

        // This method checks to see if string will fit in a specific width; returns bool; reused from earlier versions
		public bool CanStringFit(string str, double w)
		{
            // A null string is treated as fitting any width.
            if (str == null) return true;
            double fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            var textSearcher = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontSize, Brushes.Black, null, TextFormattingMode.Display);
            if (textSearcher.Width > w) return false;
			return true;
		}

		// Checks whether the string consists only of digits
        private bool isInteger(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9') return false;
            }
           return true;
        }

        // This method renders the text of the filename with emphasis on digits and separators to make it easier to read names; names starting with "_" or "." are italicized
        private void Boldify(string fName)
        {
            // An empty name throws here, since Substring(0, 1) needs at least one character;
            // MeasureOverride only calls this after TrimToFit returned a non-empty string.
            if (fName.Substring(0, 1) == "_" || fName.Substring(0, 1) == ".")
            {
                textBlock.Text = "";
                Italic i = new Italic();
                // Adds FileName, not fName, so an italic name is shown untrimmed even when
                // MeasureOverride passed a shortened string.
                i.Inlines.Add(FileName);
                textBlock.Inlines.Add(i);
            }
            else
            {
                double fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
                textBlock.Text = "";
                // Alternation order matters: letter runs, digit runs, and single separators match
                // first, and any other character matches alone, so every character lands in
                // exactly one match.
                string pattern = "([A-Za-z]+)|([0-9]+)|([\\-.,_ ])|(.)";
                if (fName != null)
                {
                    String outputName;
                    // With CleanFilenames on, a lower-to-upper case change gets an underscore,
                    // e.g. "myFile2" becomes "my_File2", and each underscore is then drawn as a
                    // small space.
                    if (Melratra.Properties.Settings.Default.CleanFilenames) outputName = Regex.Replace(fName, @"([a-z])([A-Z])", "$1_$2");
                    else outputName = fName;
                    foreach (Match m in Regex.Matches(outputName, pattern))
                    {
                        if (m.Length > 0)
                        {
                            // Only matches starting with a digit are bold; the pattern keeps digit
                            // runs whole, so "v12" renders "v" plain and "12" bold.
                            if (m.Value[0] < '0' || m.Value[0] > '9')
                            {
                                if (m.Value == "_")
                                {
                                    Run build;
                                    if (Melratra.Properties.Settings.Default.CleanFilenames) build = new System.Windows.Documents.Run(" ");
                                    else build = new System.Windows.Documents.Run("_");
                                    // Underscores, or the spaces that replace them, are drawn at
                                    // 10 points whatever the item font size, to make the separator
                                    // less prominent.
                                    build.FontSize = 10;
                                    textBlock.Inlines.Add(build);
                                }
                                else if (m.Value == " ")
                                {
                                    textBlock.Inlines.Add(new System.Windows.Documents.Run(m.Value));
                                }
                                else
                                {
                                    textBlock.Inlines.Add(new System.Windows.Documents.Run(m.Value));
                                }
                            }
                            else
                            {
                                System.Windows.Documents.Bold nameBold = new System.Windows.Documents.Bold();
                                // Bold digits are one point smaller than the item font so they
                                // take up about the same width as plain text.
                                nameBold.FontSize = fontSize - 1;
                                nameBold.Inlines.Add(m.Value);
                                textBlock.Inlines.Add(nameBold);
                            }
                        }
                    }
                }
            }
        }
	}
}
