/*
 * Shows a file or folder name taken from a full path set through the LongFileName or
 * LongFolderName dependency properties. Each property's change callback reduces the path to a
 * display name, stores it in FileName and writes it to the main TextBlock. Files with a .2do or
 * .2dx extension instead show their whole text and tint the border of the enclosing ListBoxItem.
 * With the BoldifyNumbers setting on, numeric segments are bolded and a separate marker docked on
 * the right signals truncation; otherwise the TextBlock trims with a character ellipsis. A size
 * handler adds the full name as a tooltip whenever the text is cut off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.IO;
using System.Windows.Documents;

namespace Melratra
{
    public class FileNameControl4 : DockPanel
    {
        public TextBlock textBlock;
        /// <summary>
        /// Truncation marker, used only when BoldifyNumbers is on; the size handler shows or
        /// collapses it.
        /// </summary>
        TextBlock textBlockEllipsis;

        public static readonly DependencyProperty LongFolderNameProperty = DependencyProperty.Register("LongFolderName", typeof(string), typeof(FileNameControl4),
                new UIPropertyMetadata(@"", new PropertyChangedCallback(OnFolderPathChanged)));

        /// <summary>
        /// Set to true only by OpenAsToDo, and only after the file's content and the border brush
        /// have both been applied.
        /// </summary>
        public bool isToDo = false;


        public FileNameControl4()
        {
            textBlockEllipsis = new TextBlock();
            this.LastChildFill = true;
            DockPanel.SetDock(textBlockEllipsis, Dock.Right);
            textBlock = new TextBlock();
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
            TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
            // Deferred to ApplicationIdle so the check runs after layout has settled. Measuring
            // with infinite space gives the unclipped text width, so an ActualWidth below it means
            // the text is cut off. Only then is the full FileName offered as a tooltip, and the
            // marker is shown only when the TextBlock does no trimming of its own.
            textBlock.SizeChanged += (sender, e) => {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (FileName == null) return;
                    textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double textBlockDesiredWidth = textBlock.DesiredSize.Width;
                    if (textBlock.ActualWidth < textBlockDesiredWidth)
                    {
                        ToolTipService.SetToolTip(textBlock, FileName);
                        if (textBlock.TextTrimming == TextTrimming.None)
                            textBlockEllipsis.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ToolTipService.SetToolTip(textBlock, null);
                        textBlockEllipsis.Visibility = Visibility.Collapsed;
                    }
                }), DispatcherPriority.ApplicationIdle);
            };

            // The marker must be added before textBlock: with LastChildFill, the last child added
            // takes the space that the right-docked marker leaves over.
            if (Properties.Settings.Default.BoldifyNumbers)
            {
                textBlockEllipsis.Text = "⁞";
                textBlockEllipsis.Visibility = Visibility.Collapsed;
                this.Children.Add(textBlockEllipsis);
            }
            else
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            this.Children.Add(textBlock);
        }

        public string LongFolderName
        {
            get
            {
                return ((string)base.GetValue(LongFolderNameProperty));
            }
            set
            {
                base.SetValue(LongFolderNameProperty, value);
            }
        }

        /// <summary>
        /// Folder names are never bolded or treated as to-do items. The callback takes the last
        /// path segment, so "C:\Docs\Work" shows "Work". When that segment is blank, as for a root
        /// like "D:\", the whole path is shown instead. If the path makes GetFileName throw, it is
        /// reported and the text becomes "INVALID NAME".
        /// </summary>
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            FileNameControl4 lfnc = (FileNameControl4)o;
            try
            {
                lfnc.FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(lfnc.LongFolderName);
                if (string.IsNullOrWhiteSpace(lfnc.FileName))
                    lfnc.FileName = lfnc.LongFolderName;
                lfnc.textBlock.Text =  lfnc.FileName;
            }
            catch
            {
                cHelperFiles.IsPathValidAndReport(lfnc.LongFolderName);
                lfnc.FileName = "INVALID NAME";
                lfnc.textBlock.Text = lfnc.FileName;
            }
        }

        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register("LongFileName", typeof(string), typeof(FileNameControl4),
                        new UIPropertyMetadata(@"", new PropertyChangedCallback(OnPathChanged)));

        public string LongFileName
        {
            get
            {
                return ((string)base.GetValue(LongFileNameProperty));
            }
            set
            {
                base.SetValue(LongFileNameProperty, value);
            }
        }

        /// <summary>
        /// Display name shared by both change callbacks, the size handler and Boldify; while it is
        /// null the size handler does nothing.
        /// </summary>
        public string FileName { get; set; }
        public string ToDoContent { get; set; }
        
        /// <summary>
        /// Example: "report.v2.txt" gives raw name "report.v2" and extension ".txt", so it shows
        /// "report.v2.txt" only when ShowFileExtension is on. ".gitignore" has an empty raw name
        /// and shows its extension ".gitignore". If both parts are blank, the full path is shown.
        /// When the path cannot be parsed, the extension is set to empty, so the file can never be
        /// treated as a to-do item.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            FileNameControl4 obj = (FileNameControl4)o;

            string extension, fileNameRaw;

            try
            {
                extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(obj.LongFileName);
                fileNameRaw = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(obj.LongFileName);
            }
            catch
            {
                fileNameRaw = cHelperFiles.ExtractFilename(obj.LongFileName);
                extension = "";
            }
            
            if (!string.IsNullOrWhiteSpace(fileNameRaw))
            {
                if (Properties.Settings.Default.ShowFileExtension)
                    fileNameRaw += extension;
                obj.FileName = fileNameRaw;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(extension))
                    obj.FileName = extension;
                else
                    obj.FileName = obj.LongFileName;
            }


            // The comparison is case-sensitive, so ".2DO" is not treated as a to-do file. For a
            // to-do file the text comes from the file's content, not from FileName.
            bool isToDo = false;
            if (!string.IsNullOrWhiteSpace(extension))
                if (extension == ".2do" || extension == ".2dx")
                    isToDo = true;

            if (isToDo)
                obj.OpenAsToDo(extension == ".2dx");

            else
            {
                if (Properties.Settings.Default.BoldifyNumbers)
                    obj.Boldify(obj.FileName);
                else
                    obj.textBlock.Text = obj.FileName;
            }
        }

        public async void OpenAsToDo(bool ToDoX)
        {
            try
            {
                textBlock.TextWrapping = TextWrapping.Wrap;
                using (StreamReader sr = new StreamReader(this.LongFileName))
                {
                    ToDoContent = await sr.ReadToEndAsync();
                    this.textBlock.Text = ToDoContent;
                }

                ListBoxItem lbi = cHelper.FindAnchestor<ListBoxItem>(this);
                if (ToDoX)
                    lbi.BorderBrush = (SolidColorBrush)this.FindResource("ToDoCheckedBrush");
                else
                    lbi.BorderBrush = (SolidColorBrush)this.FindResource("ToDoBrush");

                this.isToDo = true;
            }
            catch { }
        }


        /// <summary>
        /// Same check as the deferred handler set up in the constructor, but it runs at once rather
        /// than after layout settles.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (FileName == null) return;
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textBlockDesiredWidth = textBlock.DesiredSize.Width;
            if (textBlock.ActualWidth < textBlockDesiredWidth)
            {
                ToolTipService.SetToolTip(textBlock, FileName);
                if (textBlock.TextTrimming == TextTrimming.None)
                    textBlockEllipsis.Visibility = Visibility.Visible;
            }
            else
            {
                ToolTipService.SetToolTip(textBlock, null);
                textBlockEllipsis.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when every character is an ASCII digit, so an empty string also
        /// returns true.
        /// </summary>
        bool isInteger(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }


        /// <summary>
        /// Turns off built-in trimming so the right-hand marker signals truncation instead.
        /// </summary>
        private void Boldify(string fName)
        {
            textBlock.TextTrimming = TextTrimming.None;
            if (fName != null)
            {
                // Names starting with "_" or "." are shown whole in italics with no bolding.
                if (fName.StartsWith("_") || fName.StartsWith("."))
                {
                    textBlock.Text = "";
                    Italic cursiveText = new Italic();
                    cursiveText.Inlines.Add(this.FileName);
                    textBlock.Inlines.Add(cursiveText);
                }
                else
                {
                    // Each non-empty segment from NumbersRegex.Split becomes a Run, bold when
                    // long.TryParse accepts it. For example, "0042" is bold and "IMG_" is not. A
                    // digit string too long for a long fails to parse and stays normal weight. The
                    // runs are collected in a nested TextBlock that is added to textBlock as a
                    // single inline element.
                    TextBlock tb2 = new TextBlock();
                    var parts = cHelper.NumbersRegex.Split(fName);
                    foreach (string i in parts)
                    {
                        if (!string.IsNullOrEmpty(i))
                        {
                            long j = 0;
                            bool ok = long.TryParse(i, out j);
                            if (ok)
                            {
                                Run r = new Run(i);
                                r.FontWeight = FontWeights.Bold;
                                tb2.Inlines.Add(r);
                            }
                            else
                                tb2.Inlines.Add(new Run(i));
                        }
                    }
                    textBlock.Inlines.Clear();
                    textBlock.Inlines.Add(tb2);
                }
            }
        }
    }
}
