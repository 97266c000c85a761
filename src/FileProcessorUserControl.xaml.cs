using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ImageMagick;
using System.Diagnostics;
using Microsoft.Win32;
using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FileProcessorUserControl.xaml
    /// </summary>
    public partial class FileProcessorUserControl : System.Windows.Controls.UserControl
    {

        public delegate void PopupResponse(ObservableCollection<cListEntry> collection);
        public event PopupResponse response;
        
        /// <summary>
        /// Set only by InitialCheck: true once the image library answered a query, and false if
        /// that query threw or construction returned before the check. SetOperation and AddFiles
        /// return at once while it is false.
        /// </summary>
        public bool isInitalized;

        /// <summary>
        /// Entries shown in the grid. AddFiles fills it, Preview rewrites each entry's target name,
        /// folder and message, and bw_DoWork walks it by index and may remove entries.
        /// </summary>
        public ObservableCollection<cListEntry> FileCollection;
        /// <summary>
        /// Static, so every instance of the control shares one lock object. It is registered for
        /// FileCollection in AddFiles and taken by bw_DoWork when it removes an entry from the
        /// worker thread.
        /// </summary>
        public static object FLock = new object();
        /// <summary>
        /// Default view of FileCollection, replaced on each AddFiles call after the grid is
        /// rebound.
        /// </summary>
        public ICollectionView ItemCollectionView;
        /// <summary>
        /// One settings object reused across runs. ApplySettings and ValidateResizeTXT write it on
        /// the UI thread, and the worker reads it while processing, which is one reason bw_Start
        /// disables the settings panels.
        /// </summary>
        private ProcessSettings processSettings;
        /// <summary>
        /// Created once by bw_Init and reused for every run, so IsBusy tells whether a run is still
        /// going.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// Path of the Cache subfolder under the settings directory once it exists; it stays empty
        /// if the folder cannot be created.
        /// </summary>
        public string CacheDir;
        /// <summary>
        /// These four lists pair an enum value with its display text and are bound to their combo
        /// boxes in the constructor; ApplySettings reads Item1 of each selected tuple.
        /// </summary>
        public List<Tuple<ResizeModeEnum, string>> ResizeModeList;
        public List<Tuple<ImageMagick.FilterType, string>> ResizeFilterTypeList;
        public List<Tuple<PixelInterpolateMethod, string>> PixelInterpolateMethodList;
        public List<Tuple<ColorProfile, string>> ColorProfileList;

        /// <summary>
        /// File name rules, applied top to bottom so that each rule receives the previous rule's
        /// output; users reorder them by dragging.
        /// </summary>
        public ObservableCollection<RenameRuleData> RulesCollection { get; set; }
        /// <summary>
        /// Folder rules, applied the same way, that build the target folder for each entry before
        /// the file name rules run.
        /// </summary>
        public ObservableCollection<RenameRuleData> RulesFolderCollection { get; set; }
        /// <summary>
        /// Item1 is the key compared throughout the class: "rename", "RunScript", "Jpg" or an image
        /// format name, which also becomes the new extension. Item2 is the label shown in the combo
        /// and copied onto each entry.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> FileOperationsCollection { get; set; }
        
        private bool InitialCheck()
        {
            //Try statement is here to counter system issues when Visual C++ redistributables are broken or corrupted and throw an exception right here.
            //This mostly came up during win10 early adopters testing

            try {
                // Only the side effect matters here: enumerating SupportedFormats makes the
                // library load its native part, which throws when that part cannot load.
                var dumbvariable = MagickNET.SupportedFormats.Any<IMagickFormatInfo>();
                isInitalized = true;
                return true;
            }
            catch (Exception){
                isInitalized = false;
                return false;
            }
        }

        /// <summary>
        /// Order matters: the fields are created before InitializeComponent, the cache folder and
        /// the library check can each return early, and the bindings, worker and default rule are
        /// set up only after both succeed.
        /// </summary>
        public FileProcessorUserControl()
        {

            FileCollection = new ObservableCollection<cListEntry>();
            processSettings = new ProcessSettings();
            CacheDir = "";

            ResizeModeList = new List<Tuple<ResizeModeEnum, string>>();
            ResizeFilterTypeList = new List<Tuple<ImageMagick.FilterType, string>>();
            PixelInterpolateMethodList = new List<Tuple<PixelInterpolateMethod, string>>();
            ColorProfileList = new List<Tuple<ColorProfile, string>>();

            // Any saved font other than the one compared here is applied before
            // InitializeComponent; a name WPF cannot use is swallowed by the empty catch and the
            // inherited font stays.
            if (Properties.Settings.Default.Font != "Saegoe UI")
            {
                try
                {
                    FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.Font);
                }
                catch{}
            }

            InitializeComponent();

            
            //Setup cache folder
            try
            {
                var temppath = Path.GetTempPath();
                // The cache is a Cache subfolder of the settings directory, and the same path is
                // handed to the image library as its temporary directory.
                var temppath2 = Path.Combine(cHelperFiles.GetSettingsDir(), "Cache");
                try
                {
                    if (!Directory.Exists(temppath2)) Directory.CreateDirectory(temppath2);
                    CacheDir = temppath2;
                    MagickNET.SetTempDirectory(CacheDir);
                }
                catch(Exception ex) //prevent app crash on startup.
                {
                    System.Windows.MessageBox.Show("System does not allow access to " + temppath2 + ". The file processor part of the program will not work. If you need the File Processor component try installing ClickOnce version of this program from filetools.example" + System.Environment.NewLine + "The exact error is:" + System.Environment.NewLine + ex.Message.ToString().TrimEnd('\r', '\n'));
                    // An early return leaves the rule lists, bindings and worker unset, so the panel
                    // is disabled, and every public entry point checks isInitalized first.
                    this.FileProcessorGrid.IsEnabled = false;
                    return;
                }



                // Reached only once the cache folder is ready. On failure the panel is disabled
                // and a download page is offered, and both answers return before any combo is
                // bound or the worker is created.
                if (!InitialCheck())
                {
                    this.FileProcessorGrid.IsEnabled = false;
                    string messageBoxText = "This module offers additional features like image conversions and resizing but it requires Visual Studio 2015 C++ Redistributables for it to function. Please install them directly from microsoft site if you need this functionality, otherwise disregard this message. Open Microsoft.com site now?";
                    MessageBoxImage icon = MessageBoxImage.Question;
                    System.Windows.MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText, "Component needed", MessageBoxButton.YesNo, icon);
                    switch (res)
                    {
                        case System.Windows.MessageBoxResult.No:
                            //Nothing
                            break;
                        case System.Windows.MessageBoxResult.Yes:


                            try {
                                // Opens the address through the shell in the default browser; if
                                // that throws, a message asks the user to search instead.
                                Process.Start("https://www.microsoft.com/en-us/download/details.aspx?id=48145");
                            }
                            catch { System.Windows.MessageBox.Show("Could not launch web browser. Please search manually for \"vs2015 redistributables\""); }
                            break;
                    }
                    return;

                }
            }
            catch (Exception ex)
            {
                // Catches failures from the path and settings lookups above and writes an error
                // report with the inner exception text when there is one. The return leaves
                // isInitalized false, so the public entry points do nothing.
                System.Windows.MessageBox.Show("There was an issue initializing this. Please send the screenshot of error message and what were you trying to do when this happened. support@filetools.example" + System.Environment.NewLine + ex.Message.ToString());
                var logger = new cLog();
                logger.prepareErrorReport(ex.Message, ex.InnerException != null ? ex.InnerException.ToString() : "", DateTime.Now, true, "");
                return;
            }

            try
            {
                MagickNET.SetTempDirectory(CacheDir);
            }
            catch (Exception ex) //prevent app crash on startup.
            {
                System.Windows.MessageBox.Show("System does not allow access to " + CacheDir + ". The file processor part of the program will not work. If you need the File Processor component try installing ClickOnce version of this program from filetools.example" + System.Environment.NewLine + "The exact error is:" + System.Environment.NewLine + ex.Message.ToString().TrimEnd('\r', '\n'));
                return;
            }


            // The extra image options stay hidden until MoreImageOptionsButton_Click shows them.
            PanelMoreImageOptions.Visibility = Visibility.Collapsed;
            RulesCollection = new ObservableCollection<RenameRuleData>();
            // Each list control is bound in code with the collection as Source, so its items
            // follow adds and removes on that collection.
            LBRules.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = RulesCollection });

            RulesFolderCollection = new ObservableCollection<RenameRuleData>();
            LBRulesFolder.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = RulesFolderCollection });

            FileOperationsCollection = new ObservableCollection<Tuple<string, string>>();
            FileOperationCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FileOperationsCollection });
            // The list is filled and SelectedIndex is set to 0 before the SelectionChanged handler
            // is attached on the next line, so building it does not trigger a Preview during
            // construction.
            PopulateFileOperationsCollection();
            FileOperationCombo.SelectionChanged += FileOperationCombo_SelectionChanged;

            PopulateResizeModeList();
            ResizeModeCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = ResizeModeList });
            // Each combo starts on its first entry so that ApplySettings finds a selected tuple to
            // cast when it reads the combo.
            ResizeModeCombo.SelectedIndex = 0;

            PopulateResizeFilterTypeList();
            ResizeFilterTypeCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = ResizeFilterTypeList });
            ResizeFilterTypeCombo.SelectedIndex = 0;

            PopulatePixelInterpolateMethodList();
            PixelInterpolateMethodCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = PixelInterpolateMethodList });
            PixelInterpolateMethodCombo.SelectedIndex = 0;

            PopulateColorProfileList();
            ColorProfileCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = ColorProfileList });
            ColorProfileCombo.SelectedIndex = 0;

            // Must run before the first Process click, since AddFiles and bw_Start read bw.IsBusy.
            bw_Init();
            
            // The default expression includes "##", which PreviewFileOperations replaces with a
            // sequence number zero-padded to two digits when numbering is on.
            RulesCollection.Add(new RenameRuleData(true, 0, "~ (##)"));
            // NewNameCollection is static, so constructing another instance replaces the
            // dictionary that all instances use.
            NewNameCollection = new Dictionary<string, bool>();

            // Sample command only; ParseRuleScript fills the $ placeholders from each entry at
            // preview time.
            RunScriptTXT.Text = @"ffmpeg -i ""$SourceFile"" -acodec libfaac -b:a 128k -vcodec mpeg4 -b:v 1200k -flags +aic+mv4 ""$DestinationFile""";
            RunScriptTXT.ToolTip = "$SourceFile - Full path to file \n$SourceDir \n$DestinationFile - Path composed of folder and file rules \n$DestinationDir";

        }
        /// <summary>
        /// Selects operation in processor based on passed string below. Must match exactly (for now)
        /// </summary>
        /// <param name="operation">Rename, Jpg, Video, etc. Case doesnt matter.</param>
        public void SetOperation(string operation)
        {
            // The match is case-insensitive on Item1, so "JPG" selects the "Jpg" entry, and an
            // unknown name leaves the selection as it was. Setting SelectedItem raises
            // SelectionChanged, which runs Preview.
            if (!isInitalized) return;//Check if the image library finished loading
            
            foreach (var item in FileOperationsCollection)
            {
                if (item.Item1.ToLower() == operation.ToLower())
                {
                    FileOperationCombo.SelectedItem = item;
                    break;
                }
            }
        }
        /// <summary>
        /// Adds list of files to batch processor.
        /// </summary>
        /// <param name="list">List of files to add</param>
        /// <param name="operation">Change processing mode. Default: Rename</param>
        public void AddFiles(List<string> list, string operation = "")
        {
            if (!isInitalized) return;//Check if the image library finished loading
            if (bw.IsBusy)
            {
                // Nothing from the list is added while the worker runs, because the worker walks
                // FileCollection by index.
                System.Windows.MessageBox.Show("Please wait operation to finish before adding new items");
            }
            else
            {
                cListEntry item;
                foreach (string f in list)
                {
                    item = new cListEntry(f);
                    // This value is only shown until the next preview, which overwrites it with
                    // the selected operation's label.
                    item.Operation = operation;
                    FileCollection.Add(item);
                    
                }
                // Called on every add. It lets the grid's view read the collection under FLock
                // while the worker removes items from another thread.
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(FileCollection, FLock);
                DG.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FileCollection });
                ItemCollectionView = CollectionViewSource.GetDefaultView(FileCollection);
            }
        }

        private void PopulateFileOperationsCollection()
        {
            // The keys "rename" and "RunScript" are compared case-sensitively in
            // PreviewFileOperations, CheckOperation and bw_DoWork, while Preview lowercases them
            // for the IsPro check.
            FileOperationsCollection.Add(new Tuple<string, string>("rename", "Rename"));
            FileOperationsCollection.Add(new Tuple<string, string>("RunScript", "Run Script"));
            FileOperationsCollection.Add(new Tuple<string, string>("Jpg", "Convert to JPG"));
            string PRO = "";
            // The prefix only changes the label; the actual refusal happens in Preview when a
            // conversion other than Jpg is selected.
            if (!Properties.Settings.Default.IsPro) PRO = "[PRO] ";
            // Lists only formats the library can write. The key is the format name, which
            // PreviewFileOperations lowercases into the new extension, so Png gives ".png".
            foreach (var f in MagickNET.SupportedFormats.Where(x => x.SupportsWriting)) {
                FileOperationsCollection.Add(new Tuple<string, string>(f.Format.ToString(), PRO + "Convert to " + f.Format.ToString() + " | " + f.Description));
            }

            

            FileOperationCombo.SelectedIndex = 0;
            
        }
        
        /// <summary>
        /// These four modes are handled by the switch in bw_ProcessImage.
        /// </summary>
        private void PopulateResizeModeList()
        {

            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FitWithin, "Fit within"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.MinimumSize, "Minimum Size"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FixedWidth, "Fixed Width"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FixedHeight, "Fixed Height"));

        }
        private void PopulateResizeFilterTypeList()
        {
            
            // Adds every FilterType value in enum order, so the default selection at index 0 is
            // the first declared value.
            foreach (FilterType ft in Enum.GetValues(typeof(FilterType)))
            {
                ResizeFilterTypeList.Add(new Tuple<FilterType, string>(ft, ft.ToString()));
            }
        }
        private void PopulatePixelInterpolateMethodList()
        {
            // Likewise adds every interpolation method in enum order.
            foreach (PixelInterpolateMethod pim in Enum.GetValues(typeof(PixelInterpolateMethod)))
            {
                PixelInterpolateMethodList.Add(new Tuple<PixelInterpolateMethod, string>(pim, pim.ToString()));
            }
        }
        private void PopulateColorProfileList()
        {
            // Fixed list of six built-in profiles; the first one is preselected.
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.AdobeRGB1998, "AdobeRGB1998"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.AppleRGB, "AppleRGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.CoatedFOGRA39, "CoatedFOGRA39"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.ColorMatchRGB, "ColorMatchRGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.SRGB, "SRGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.USWebCoatedSWOP, "USWebCoatedSWOP"));
        }


        private void BatchFileName_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BatchFolderBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BatchFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        
        /// <summary>
        /// Accepts only file rules. The dragged rule is removed and reinserted at the index the
        /// drop target held before the removal, so in [A,B,C] dropping A on C gives [B,C,A], and
        /// dropping C on A gives [C,A,B].
        /// </summary>
        private void LBRules_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(RenameRuleData))) return;
            ListBox target = sender as ListBox;
            RenameRuleData data = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;

            if (data.FileRule == false) return;

            RenameRuleData dropData = GetObjectDataFromPoint(target, e.GetPosition(target)) as RenameRuleData;
            if (data != null && dropData != null)
            {
                int index = RulesCollection.IndexOf(dropData);
                RulesCollection.Remove(data);
                RulesCollection.Insert(index, data);
                LBRules.SelectedItem = data;
            }
            // Any drop, even one that lands outside an item and moves nothing, requires a new
            // preview before processing.
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Mirror of LBRules_Drop for the folder list; it rejects file rules so the two lists never
        /// exchange items.
        /// </summary>
        private void LBRulesFolder_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(RenameRuleData))) return;
            ListBox target = sender as ListBox;
            RenameRuleData data = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;

            if (data.FileRule == true) return;

            RenameRuleData dropData = GetObjectDataFromPoint(target, e.GetPosition(target)) as RenameRuleData;
            if (data != null && dropData != null)
            {
                int index = RulesFolderCollection.IndexOf(dropData);
                RulesFolderCollection.Remove(data);
                RulesFolderCollection.Insert(index, data);
                LBRulesFolder.SelectedItem = data;
            }
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// A drag starts only when the press is within 25 pixels of the item's left edge and not
        /// inside a button, so clicks elsewhere in the item reach its own controls.
        /// </summary>
        private void LBRules_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem draggeditem = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (draggeditem == null) return;
            if (Mouse.GetPosition(draggeditem).X > 25) return;

            Button button = cHelper.FindAnchestor<Button>((DependencyObject)e.OriginalSource);
            if (button != null) return;

            ListBox source = sender as ListBox;
            RenameRuleData rule = GetObjectDataFromPoint(source, e.GetPosition(source)) as RenameRuleData;
            if (rule != null)
            {
               
                // DoDragDrop returns only when the drop ends; the data object carries the
                // RenameRuleData that the Drop handlers read back by type.
                DragDrop.DoDragDrop(source, rule, DragDropEffects.Move);
                
            }
        }
        /// <summary>
        /// Maps a point to the bound item under it by hit-testing and then walking up the visual
        /// tree until an element is recognised as an item container. It returns null when the point
        /// hits nothing or the walk reaches the ListBox itself.
        /// </summary>
        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            //This statement will return the UIElement that mouse clicked at the point
            UIElement element = source.InputHitTest(point) as UIElement;

            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                // ItemFromContainer returns UnsetValue for any element that is not an item
                // container, which is why the loop climbs one parent at a time.
                while (data == DependencyProperty.UnsetValue)
                {
                    // Get Item data from Item container
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                        element = VisualTreeHelper.GetParent(element) as UIElement;

                    if (element == source)
                        return null;
                }

                if (data != DependencyProperty.UnsetValue)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// New rules are appended at the end, so they run after all existing file rules.
        /// </summary>
        private void RulesAdd_Click_Click(object sender, RoutedEventArgs e)
        {
            RulesCollection.Add(new RenameRuleData(true, 0, "~"));
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Creates a folder rule, marked by FileRule false, which the folder list's Drop handler
        /// accepts.
        /// </summary>
        private void RulesFolderAdd_Click(object sender, RoutedEventArgs e)
        {
            RulesFolderCollection.Add(new RenameRuleData(false, 0, "~"));
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// The button's DataContext is the rule of its row, and FileRule decides which of the two
        /// collections the rule is removed from.
        /// </summary>
        private void RuleDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (button.DataContext.GetType() != typeof(RenameRuleData)) return;

            var rule = (RenameRuleData)button.DataContext;

            if (rule == null) return;

            if (rule.FileRule) RulesCollection.Remove(rule);
            else RulesFolderCollection.Remove(rule);
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Applies one rule to the name built so far and returns the new name. A rule type matched
        /// by none of the branches returns name1 unchanged.
        /// </summary>
        private string ProcessRule(cListEntry entry, RenameRuleData rule, string name1)
        {

            if (rule.RuleType == RuleTypeEnum.RegEx)
            {
                var regexOptions = RegexOptions.None;
                if (rule.IgnoreCase) regexOptions = RegexOptions.IgnoreCase;
                try
                {
                    // The pattern and replacement come straight from the rule. An invalid pattern
                    // throws, and the catch turns the name into "REGEX Error" only when the
                    // pattern contains '*'; otherwise the name passes through unchanged.
                    name1 = Regex.Replace(name1, rule.Pattern, rule.Replacement, regexOptions);
                }
                catch{
                    if (rule.Pattern.Contains("*")) name1 = "REGEX Error";
                }
            }
            else
                if (rule.RuleType == RuleTypeEnum.Simple)
                name1 = ParseRuleSimple(entry, name1, rule);
            else if (rule.RuleType == RuleTypeEnum.MP3)
                name1 = ParseRuleMP3(entry, name1, rule);
            else if (rule.RuleType == RuleTypeEnum.Image)
                name1 = ParseRuleImage(entry, name1, rule);
            else if (rule.RuleType == RuleTypeEnum.Video)
                name1 = ParseRuleVideo(entry, name1, rule);
            else if (rule.RuleType == RuleTypeEnum.Document)
                name1 = ParseRuleDocument(entry, name1, rule);



            return name1;
        }

        private void FileOperationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the operation previews right away, so the new extensions and the readiness
            // count update without a click.
            Preview();
        }

        private void PreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Order matters: the IsPro check comes first, and ApplySettings then fills processSettings
        /// so both preview passes see the current controls. NewNameCollection is emptied so that
        /// clash detection starts fresh, and only a complete pass enables Process.
        /// </summary>
        private void Preview()
        {
            if (!Properties.Settings.Default.IsPro){
                // Lowercased so that "RunScript" compares as "runscript" here.
                var operation = ((Tuple<string, string>)FileOperationCombo.SelectedItem).Item1.ToLowerInvariant();
                if (operation != "rename" && operation != "jpg" && operation != "runscript")
                {
                    System.Windows.MessageBox.Show("This feature is available only in Pro version. Get Pro version now?", "Unlock to Proceed", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // A disabled button is the signal ProcessBtn_Click checks after calling
                    // Preview to abandon the run.
                    ProcessBtn.IsEnabled = false;
                    return;
                }
            }
            ApplySettings();
            PreviewFolderOperations();
            PreviewFileOperations();
            NewNameCollection.Clear();
            CheckEntries();
            ProcessBtn.IsEnabled = true;
        }

        /// <summary>
        /// Each entry's folder name starts empty and is passed through the active folder rules in
        /// order. With no active folder rules FolderTo becomes "".
        /// </summary>
        private void PreviewFolderOperations()
        {
            string newfoldername;
            foreach (var entry in FileCollection)
            {
                newfoldername = "";
                foreach (var rule in RulesFolderCollection)
                {
                    if (rule.IsActive == false) continue;

                    newfoldername = ProcessRule(entry, rule, newfoldername);
                }
                entry.FolderTo = newfoldername;

            }
        }

        private void PreviewFileOperations()
        {
            
            // One counter spans the whole list in grid order, so the entries' positions decide
            // their numbers.
            int seq = processSettings.SequentialNumberFilesStart;
            
            //Preview is used to show operation results without actually processing anything
            string name1;
            foreach (var entry in FileCollection)
            {
                entry.Message = String.Empty;
                // File rules start from the name without its extension; the extension is added
                // back below according to the operation.
                name1 = entry.FileNameWithoutExtension;

                foreach (var rule in RulesCollection)
                {
                    if (rule.IsActive == false) continue;

                    name1 = ProcessRule(entry, rule, name1);
                }

                //Calculate sequential numbers, apply them now
                if (processSettings.bSequentialNumberFiles)
                {
                    // Every run of # is replaced in a single pass by seq, zero-padded to the
                    // length of the first run; the later loop iterations find no # left. For
                    // example, seq 7 and "a##b###" give "a07b07".
                    var sharpIndex = name1.IndexOf("#");
                    if (sharpIndex != -1)
                    {
                        //Match first set of sharps now
                        var matches = Regex.Matches(name1, @"#+");
                        foreach (Match m in matches)
                        {
                            //Apply first match
                            if (m.Length > 0)
                            {
                                name1 = Regex.Replace(name1, @"#+", seq.ToString("D" + m.Length.ToString()));
                            }
                        }
                        // Incremented once per entry that contained #, so entries without # do not
                        // use up a number.
                        seq++;
                    }
                }
                
                // Rename keeps the original extension, RunScript keeps the bare rule result, and a
                // conversion appends the lowercased key, for example "photo" plus "Jpg" gives
                // "photo.jpg".
                if (processSettings.Operation.Item1 == "rename")
                    entry.FileNameNew = name1 + entry.Extension; //prepare new filename. Ext probably doesnt need to be changed anyway
                else if (processSettings.Operation.Item1 == "RunScript")
                {
                    entry.FileNameNew = name1;
                    // Built after FileNameNew is assigned; $DestinationFile is filled from
                    // entry.FullPathNew. The command text shown in Message is exactly what
                    // bw_RunScript will run.
                    entry.ScriptToRun = ParseRuleScript(entry, RunScriptTXT.Text);
                    entry.Message = "Execute script: " + entry.ScriptToRun;
                }
                else
                {
                    entry.FileNameNew = name1 + "." + processSettings.Operation.Item1.ToLower(); //prepare new filename with new extension
                }
                // The label is copied onto the entry for display only; the worker decides on
                // processSettings.Operation.Item1.
                entry.Operation = processSettings.Operation.Item2;
                
            }
        }
       

        /// <summary>
        /// CheckName runs first, and &amp;&amp; skips CheckOperation when the name fails. The
        /// header shows how many entries are not ready, which bw_DoWork will skip.
        /// </summary>
        private void CheckEntries()
        {
            int invalid = 0;
            foreach (var entry in FileCollection)
            {
                entry.IsReady = CheckName(entry) && CheckOperation(entry);
                if (!entry.IsReady) invalid++;
            }
            HeaderReady.Text = invalid.ToString();
        }

        /// <summary>
        /// Static, so every instance shares it. The keys are full destination paths compared with
        /// the default case-sensitive comparer, so "A.jpg" and "a.jpg" count as different names.
        /// </summary>
        public static Dictionary<string, bool> NewNameCollection
        {
            get;
            set;
        }
        /// <summary>
        /// Checks run in a fixed order: folder characters, file name characters (optionally
        /// repaired), an existing file on disk, and then a clash within this batch. The first
        /// failure sets Message and returns false.
        /// </summary>
        private bool CheckName(cListEntry entry)
        {
            if (!entry.IsFolderToValid())
            {
                entry.Message = "Folder contains invalid characters";
                return false;
            }

            if (!entry.IsFileNameNewValid())
            {
                if (ReplaceInvalidCharactersActiveCheckbox.IsChecked.Value)
                {
                    // Replaces each invalid file name character with the replacement text, for
                    // example "a:b.jpg" with "_" becomes "a_b.jpg"; an empty replacement removes
                    // the characters instead.
                    foreach (var invalidchar in System.IO.Path.GetInvalidFileNameChars())
                    {
                        try
                        {
                            entry.FileNameNew = entry.FileNameNew.Replace(invalidchar.ToString(), processSettings.ReplacementForInvalid);
                        }
                        catch { }

                    }
                    // Checked again because the replacement text can itself contain invalid
                    // characters.
                    if (!entry.IsFileNameNewValid())
                    {
                        entry.Message = "File still contains invalid characters";
                        return false;
                    }
                }
                else
                {
                    entry.Message = "File contains invalid characters";
                    return false;
                }
            }
            
            //if file exists - should become false
            if (entry.FileNameNewExists)
            {
                entry.Message = "Filename conflict";
                return false;
            }

            // The first entry to claim a destination path keeps it and later entries with the same
            // path are flagged. A name added here stays reserved even if CheckOperation then
            // rejects the entry.
            if (NewNameCollection.ContainsKey(entry.FullPathNew))
            {
                entry.Message = "Another file will get the same name";
                return false;
            }
            else
            {
                NewNameCollection.Add(entry.FullPathNew, true);
            }
            

            return true;
        }

        /// <summary>
        /// Rename and RunScript accept any file. A conversion needs a source extension the library
        /// can read; otherwise FileNameNew is blanked, which also makes bw_ProcessImage return
        /// early.
        /// </summary>
        private bool CheckOperation(cListEntry entry)
        {
            if (processSettings.Operation.Item1 == "rename")
                return true;

            if (processSettings.Operation.Item1 == "RunScript")
                return true;

            if (IsMagickSupportedFormat(entry.Extension))
                return true;
            
            entry.FileNameNew = "";
            entry.Message = "Not an image";
            return false;
        }

        /// <summary>
        /// "*" is the original name without extension and "~" the name produced by the earlier
        /// rules; the date tokens come from entry.dateTime. Month, day and minute are padded to two
        /// digits and the hour is not, so 9:05 on day 7 of month 3 gives $M "03", $D "07", $H "9"
        /// and $m "05".
        /// </summary>
        private string ParseRuleSimple(cListEntry entry, string currentName, RenameRuleData rule)
        {
            // Because "*" and "~" are substituted first, any $ token that appears inside those
            // names is substituted afterwards as well.
            string result = rule.Expression
                .Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName)

                .Replace("$CurrentPath", entry.FolderFrom)
                .Replace("$M", entry.dateTime.Month.ToString("D2"))
                .Replace("$D", entry.dateTime.Day.ToString("D2"))
                .Replace("$Y", entry.dateTime.Year.ToString())
                .Replace("$H", entry.dateTime.Hour.ToString())
                .Replace("$m", entry.dateTime.Minute.ToString("D2"));
            return result;
        }
        /// <summary>
        /// Substitutes MP3 tag values. When there is no tag data or the song title is blank, the
        /// rule is skipped, returning the current name or, if that is blank, the original name.
        /// </summary>
        private string ParseRuleMP3(cListEntry entry, string currentName, RenameRuleData rule)
        {
            var md = UtilMetadataMP3.GetMeta(entry.FullPath);
            if (md == null || String.IsNullOrWhiteSpace(md.Song))
            {
                if (String.IsNullOrWhiteSpace(currentName))
                    return entry.FileNameWithoutExtension;
                else
                    return currentName;
            }

            string result = rule.Expression
                .Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName)

                .Replace("$CurrentPath", entry.FolderFrom)
                .Replace("$Artist", md.Artist)
                .Replace("$Album", md.Album)
                .Replace("$Song", md.Song)
                .Replace("$Year", md.Year)
                .Replace("$Bitrate", md.Bitrate)
                .Replace("$Length", md.Length)
                .Replace("$Track", md.Number);
            return result;
        }
        /// <summary>
        /// Substitutes image metadata. An invalid result returns the current name, or the original
        /// name when the current name is blank.
        /// </summary>
        private string ParseRuleImage(cListEntry entry, string currentName, RenameRuleData rule)
        {
            cMetadataImage md = UtilMetadata.GetMeta(entry.FullPath);
            if (md == null || !md.isValid)
            {
                if (String.IsNullOrWhiteSpace(currentName))
                    return entry.FileNameWithoutExtension;
                else
                    return currentName;
            }


            // "hh" is the 12-hour clock and "HH" the 24-hour clock, so 14:05 gives h "02" and H
            // "14".
            string h = md.DateTaken.ToString("hh");
            string H = md.DateTaken.ToString("HH");
            string m = md.DateTaken.ToString("mm");
            string s = md.DateTaken.ToString("ss");

            // Longer tokens come before their prefixes: "$DateTaken" and "$DPI" before "$D", and
            // "$mm" before "$m". Otherwise "$D" would consume the start of "$DateTaken".
            string result = rule.Expression
                .Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName)

                .Replace("$CurrentPath", entry.FolderFrom)
                .Replace("$Resolution", md.resolution)
                .Replace("$Color", md.colorSpace)
                .Replace("$DPI", md.DPI)
                .Replace("$mm", md.mm)
                .Replace("$Shutter", md.Shutter)
                .Replace("$F", md.F)
                .Replace("$ISO", md.ISO)
                .Replace("$DateTaken", md.DateTaken.ToShortDateString().Replace('/','-'))
                .Replace("$M", md.DateTaken.Month.ToString("D2"))
                .Replace("$D", md.DateTaken.Day.ToString("D2"))
                .Replace("$Y", md.DateTaken.Year.ToString())
                .Replace("$H", H)
                .Replace("$h", h)
                .Replace("$m", m)
                .Replace("$s", s);
            return result;

        }
        /// <summary>
        /// Substitutes video metadata; a blank Length is treated as missing metadata and the rule
        /// is skipped as in the other metadata rules.
        /// </summary>
        private string ParseRuleVideo(cListEntry entry, string currentName, RenameRuleData rule)
        {
            cMetadataVideo md = UtilMetadataVideo.GetMeta(entry.FullPath);

            if (md == null || String.IsNullOrWhiteSpace(md.Length)) {
                if (String.IsNullOrWhiteSpace(currentName))
                    return entry.FileNameWithoutExtension;
                else
                    return currentName;
            }
                
            string result = rule.Expression
                .Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName)

                .Replace("$CurrentPath", entry.FolderFrom)
                .Replace("$Resolution", md.Resolution)
                .Replace("$Bitrate", md.Bitrate)
                .Replace("$FourCC", md.FourCC)
                .Replace("$Framerate", md.Framerate)
                .Replace("$Length", md.Length);
            return result;
        }
        /// <summary>
        /// Substitutes document metadata; a blank page count is treated as missing metadata.
        /// </summary>
        private string ParseRuleDocument(cListEntry entry, string currentName, RenameRuleData rule)
        {
            cMetadataDocument md = UtilMetadataDocument.GetMeta(entry.FullPath);

            if (md == null || String.IsNullOrWhiteSpace(md.Pages))
            {
                if (String.IsNullOrWhiteSpace(currentName))
                    return entry.FileNameWithoutExtension;
                else
                    return currentName;
            }

            string result = rule.Expression
                .Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName)

                .Replace("$CurrentPath", entry.FolderFrom)
                .Replace("$Author", md.Author)
                .Replace("$Characters", md.Characters)
                .Replace("$Pages", md.Pages);
            return result;
        }
        /// <summary>
        /// Fills the source and destination placeholders, with Dir and Folder as two names for the
        /// same value. Every value passes through ScriptArgument first.
        /// </summary>
        private string ParseRuleScript(cListEntry entry, string script)
        {
            var result = script
                .Replace("$SourceFile", ScriptArgument(entry.FullPath))
                .Replace("$SourceDir", ScriptArgument(entry.FolderFrom))
                .Replace("$SourceFolder", ScriptArgument(entry.FolderFrom))

                .Replace("$DestinationFile", ScriptArgument(entry.FullPathNew))
                .Replace("$DestinationDir", ScriptArgument(entry.FolderTo))
                .Replace("$DestinationFolder", ScriptArgument(entry.FolderTo));

            return result;
        }
        /// <summary>
        /// Paths cannot contain quotes or line breaks; drop them so a value stays inside the quotes the script puts around it.
        /// </summary>
        private static string ScriptArgument(string value)
        {
            // A null path comes back as null, and string.Replace with a null replacement removes
            // the placeholder from the script.
            if (value == null) return value;
            return value.Replace("\"", "").Replace("\r", "").Replace("\n", "");
        }
        /// <summary>
        /// Takes an extension with or without a leading dot and matches it case-insensitively as a
        /// substring of a readable format's name, so ".TIF" becomes "tif" and matches any readable
        /// format whose name contains it.
        /// </summary>
        private static bool IsMagickSupportedFormat(string format)
        {
            if (String.IsNullOrWhiteSpace(format)) return false;
            if (format.Substring(0, 1) == ".") format = format.Substring(1);
            format = format.ToLowerInvariant();

            //these images are weird. Doesnt process 'pdf' or 'txt' attempts to OCR it, does quite a bad job at it.
            if (format == "txt" || format == "pdf") return false;
            return MagickNET.SupportedFormats.Any(x => x.Format.ToString().ToLowerInvariant().Contains(format) && x.SupportsReading);
        }
        
        /// <summary>
        /// Copies the current control values into processSettings. Preview calls it first so that
        /// every later preview and processing step sees the same values.
        /// </summary>
        private void ApplySettings()
        {
            processSettings.Operation = (Tuple<string, string>)FileOperationCombo.SelectedItem;

            //sequential numbers
            processSettings.bSequentialNumberFiles = SequenceNumberActiveCheckbox.IsChecked.Value;
            // A value that does not parse leaves 0 as the start, so "abc" numbers from 0.
            int.TryParse(SequenceNumberStartTXT.Text, out processSettings.SequentialNumberFilesStart);

            // If none of the four rotation buttons is checked, Rotate keeps its value from the
            // previous run.
            if (Rotate0.IsChecked.Value) processSettings.Rotate = RotateModeEnum.R0;
            else if (RotateLeft.IsChecked.Value) processSettings.Rotate = RotateModeEnum.RLeft;
            else if (RotateRight.IsChecked.Value) processSettings.Rotate = RotateModeEnum.RRight;
            else if (Rotate180.IsChecked.Value) processSettings.Rotate = RotateModeEnum.R180;


            //change dpi
            processSettings.bChangeDPI = DPIActiveCheckbox.IsChecked.Value;
            // When DPI is on, the values come from ValidateResizeTXT, which ProcessBtn_Click runs
            // before Preview. When it is off, they are zeroed here after that validation.
            if (processSettings.bChangeDPI) {
            }
            else
            {
                processSettings.DPIX = 0;
                processSettings.DPIY = 0;
            }

            //resize
            processSettings.bResize = ResizeActiveCheckbox.IsChecked.Value;

            // The casts rely on each combo having a selection, which the constructor sets to index
            // 0.
            processSettings.pixelInterpolateMethod = ((Tuple<PixelInterpolateMethod, string>)PixelInterpolateMethodCombo.SelectedItem).Item1;
            processSettings.filterType = ((Tuple<FilterType, string>)ResizeFilterTypeCombo.SelectedItem).Item1;
            
            processSettings.ResizeMode = ((Tuple<ResizeModeEnum, string>)ResizeModeCombo.SelectedItem).Item1;
            processSettings.ResizeLargerOnly = ResizeShrinkOnlyCheckbox.IsChecked.Value;

            //color profile
            processSettings.bChangeColorProfile = ColorProfileActiveCheckbox.IsChecked.Value;
            processSettings.ImageColorProfile = ((Tuple<ColorProfile, string>)ColorProfileCombo.SelectedItem).Item1;

            //image quality
            if (QualityActiveCheckbox.IsChecked.Value && QualityStackPanel.Visibility == Visibility.Visible)
                processSettings.bChangeImageQuality = true;
            else
                processSettings.bChangeImageQuality = false;
            // The slider value is truncated to an int, for example 85.7 becomes 85.
            processSettings.ImageQuality = (int)QualitySlider.Value;

            //watermark
            processSettings.bAddWatermark = WatermarkActiveCheckbox.IsChecked.Value;
            if (processSettings.bAddWatermark)
            {
                processSettings.WatermarkText = WatermarkTXT.Text;
                // The watermark position is fixed to the bottom-left corner; only the text comes
                // from the UI.
                processSettings.WatermarkGravity = Gravity.Southwest;
            }
            else processSettings.WatermarkText = "";

            try
            {
                processSettings.ReplacementForInvalid = ReplaceInvalidCharactersTXT.Text;
            }
            catch
            {
                processSettings.ReplacementForInvalid = String.Empty;
            }


            // Chooses between the console-window branch and the captured-output branch in
            // bw_RunScript.
            processSettings.CMDRedirect = CMDRedirectScriptOutputCheckbox.IsChecked.Value;
        }
        /// <summary>
        /// Runs on every Process click, even with resize and DPI off, so both size boxes must hold
        /// unsigned whole numbers for any operation to start; "-5" or an empty box fails.
        /// </summary>
        private bool ValidateResizeTXT()
        {
            if (!uint.TryParse(ResizeWidthTXT.Text, out processSettings.Width)) {
                System.Windows.MessageBox.Show("Error in Width");
                return false;
            }
            if (!uint.TryParse(ResizeHeightTXT.Text, out processSettings.Height)) {
                System.Windows.MessageBox.Show("Error in Height");
                return false;
            }

            // An empty DPI X sets both values to 0, which bw_ProcessImage reads as keeping the
            // image's current density.
            if (String.IsNullOrWhiteSpace(ResizeDpiXTXT.Text))
            {
                processSettings.DPIX = 0;
                processSettings.DPIY = 0;
                return true;
            }
            else if (String.IsNullOrWhiteSpace(ResizeDpiYTXT.Text))
            {
                if (!double.TryParse(ResizeDpiXTXT.Text, out processSettings.DPIX))
                {
                    System.Windows.MessageBox.Show("Error in DPI X");
                    return false;
                }
                else
                {

                    processSettings.DPIY = processSettings.DPIX;
                    ResizeDpiYTXT.Text = ResizeDpiXTXT.Text;
                    return true;
                }
                
            }

            if (!double.TryParse(ResizeDpiXTXT.Text, out processSettings.DPIX))
            {
                System.Windows.MessageBox.Show("Error in DPI X");
                return false;
            }
            if (!double.TryParse(ResizeDpiYTXT.Text, out processSettings.DPIY))
            {
                System.Windows.MessageBox.Show("Error in DPI Y");
                return false;
            }
            return true;
        }
        
      


        private void ProcessBtn_Click(object sender, RoutedEventArgs e)
        {
            // This runs before Preview because ApplySettings then resets DPIX and DPIY to 0 when
            // DPI is off.
            if (!ValidateResizeTXT()) return; //there is no preview needed because they have NO AFFECT on result shown in rule preview
            Preview();
            if (!ProcessBtn.IsEnabled) return; //the operation was refused
            bw_Start();
        }

        /// <summary>
        /// Progress and cancellation are both enabled. The worker is started from a click handler
        /// on the UI thread, so ProgressChanged and RunWorkerCompleted are raised there.
        /// </summary>
        public void bw_Init()
        {
            
            bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Error is set when bw_DoWork throws. Every outcome re-enables the controls that bw_Start
        /// disabled.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                bwStatusTXT.Text = "Task Cancelled.";
            }
            else if (e.Error != null)
            {
                bwStatusTXT.Text = "Error while performing background operation.";
            }
            else
            {
                bwStatusTXT.Text = "Done";
            }

            ProcessBtn.IsEnabled = true;
            CancelBtn.IsEnabled = false;
            ClearBtn.IsEnabled = true;
            SettingsStackPanel1.IsEnabled = true;
            SettingsStackPanel2.IsEnabled = true;
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage stays in 0 to 100 as computed in bw_DoWork.
            bwProgressBar.Value = e.ProgressPercentage;
            bwStatusTXT.Text = "Processing... " + bwProgressBar.Value.ToString() + "%";
        }

        /// <summary>
        /// Runs on a worker thread and processes entries by index in grid order. It relies on
        /// processSettings and each entry's preview results being fixed while it runs.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            int i;

            bw.ReportProgress(0);
            i = 0;

            int totalfiles = FileCollection.Count();
            // Count is read again on each pass because removals shrink the list.
            while (i < FileCollection.Count())
            {
                var entry = FileCollection[i];
                // Entries that CheckEntries flagged (invalid or clashing names) are left as they are.
                if (entry.IsReady)
                {
                    if (processSettings.Operation.Item1 == "rename")
                        entry.ProcessRename();
                    else if (processSettings.Operation.Item1 == "RunScript")
                        bw_RunScript(entry);
                    else
                        bw_ProcessImage(entry);
                }

                // When this setting is on, an entry with IsOK "true" is removed and i stays, so
                // the next entry moves into position i.
                if (Properties.Settings.Default.FPClearItemOnDone)
                {
                    if (entry.IsOK == "true")
                    {
                        // Taken under FLock, the lock the bound view reads the list with.
                        lock (FLock) FileCollection.Remove(entry);
                        //Do not increment
                    }
                    else i++;
                }
                else
                { 
                    //Always increment
                    i++;
                }
                    


                // With 4 entries and none removed, the first pass reports 2*100/5 = 40 and the
                // last reports 5*100/5 = 100.
                bw.ReportProgress((i + 1) * 100 / (FileCollection.Count() + 1));
                
                // Checked after each entry, so the current entry always finishes first. Setting
                // e.Cancel makes RunWorkerCompleted see Cancelled.
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    bw.ReportProgress(0);
                    return;
                }
            }
            bw.ReportProgress(100);
        }

        /// <summary>
        /// Disables every control that could change the list or the settings while the worker reads
        /// them; RunWorkerCompleted restores them.
        /// </summary>
        private void bw_Start()
        {
            ProcessBtn.IsEnabled = false;
            CancelBtn.IsEnabled = true;
            ClearBtn.IsEnabled = false;
            SettingsStackPanel1.IsEnabled = false;
            SettingsStackPanel2.IsEnabled = false;

            if (!bw.IsBusy)
                bw.RunWorkerAsync();
        }
        /// <summary>
        /// Only sets CancellationPending; bw_DoWork stops after the current entry.
        /// </summary>
        private void bw_Cancel()
        {
            if (bw.IsBusy)
            {
                bw.CancelAsync();
            }
        }

        /// <summary>
        /// Applies the steps in a fixed order (rotate, density, resize, colour profile, quality,
        /// watermark) and then writes. The result and any error are recorded on the entry rather
        /// than thrown.
        /// </summary>
        private void bw_ProcessImage(cListEntry entry)
        {
            // A blank name means CheckOperation rejected the file as not readable.
            if (String.IsNullOrWhiteSpace(entry.FileNameNew)) return;
            
            entry.Message = "In progress...";
            string fullNewPath = Path.Combine(entry.FolderTo, entry.FileNameNew);

            try
            {
                // The target folder is created on demand for each entry.
                if (!Directory.Exists(entry.FolderTo)) Directory.CreateDirectory(entry.FolderTo);
                using (var mimage = new MagickImage(entry.FullPath))
                {
                    // The enum's numeric value is passed as degrees of rotation.
                    mimage.Rotate((double)processSettings.Rotate);

                    // DPIX 0 with DPI on comes from an empty X box and writes back the image's
                    // existing density.
                    if (processSettings.bChangeDPI)
                        if (processSettings.DPIX != 0)
                            mimage.Density = new Density(processSettings.DPIX, processSettings.DPIY);
                        else
                            mimage.Density = new Density(mimage.Density.X, mimage.Density.Y);

                    if (processSettings.bResize)
                    {
                        mimage.Interpolate = processSettings.pixelInterpolateMethod;
                        mimage.FilterType = processSettings.filterType;

                        // Resize with two sides keeps the aspect ratio and fits the image inside
                        // that box.
                        switch (processSettings.ResizeMode)
                        {
                            case ResizeModeEnum.FitWithin:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    // With shrink-only on, FitWithin resizes only when both target
                                    // sides are smaller, so a 4000x3000 image in 800x600 becomes
                                    // 800x600, while a 500x400 image is left as it is.
                                    if (processSettings.Width < mimage.Width && processSettings.Height < mimage.Height)
                                        mimage.Resize(processSettings.Width, processSettings.Height);
                                }
                                else
                                    mimage.Resize(processSettings.Width, processSettings.Height);
                                break;
                            case ResizeModeEnum.FixedWidth:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    if (processSettings.Width < mimage.Width)
                                        mimage.Resize(processSettings.Width, 30000);
                                }
                                else
                                    mimage.Resize(processSettings.Width, 30000);
                                break;
                            case ResizeModeEnum.FixedHeight:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    if (processSettings.Height < mimage.Height)
                                        mimage.Resize(30000, processSettings.Height);
                                }
                                else
                                    mimage.Resize(30000, processSettings.Height);
                                break;
                            case ResizeModeEnum.MinimumSize:
                                // Picks the side that makes the result cover the box. A 4000x2000
                                // image (ratio 2) for 800x600 (ratio 1.33) takes the height branch
                                // and becomes 1200x600, while 2000x4000 (ratio 0.5) takes the
                                // width branch and becomes 800x1600.
                                double currentRatio = (double)mimage.Width / (double)mimage.Height;
                                double desiredRatio = (double)processSettings.Width / (double)processSettings.Height;
                                if (currentRatio <= desiredRatio)
                                {
                                    if (processSettings.ResizeLargerOnly)
                                    {
                                        if (processSettings.Width < mimage.Width)
                                            mimage.Resize(processSettings.Width, 30000);
                                    }
                                    else
                                        mimage.Resize(processSettings.Width, 30000);
                                }
                                else
                                {
                                    if (processSettings.ResizeLargerOnly)
                                    {
                                        if (processSettings.Height < mimage.Height)
                                            mimage.Resize(30000, processSettings.Height);
                                    }
                                    else
                                        mimage.Resize(30000, processSettings.Height);
                                }
                                break;
                        }
                    }

                    if (processSettings.bChangeColorProfile)
                    {
                        try
                        {
                            //Dont break if we dont have color profiles
                            IColorProfile existingProfile = mimage.GetColorProfile();
                            // Adding sRGB first gives an image with no embedded profile a source
                            // profile, so the next SetProfile can convert from it. Failures here
                            // are swallowed so that a missing profile does not stop the file.
                            if (existingProfile == null)
                                mimage.SetProfile(ColorProfile.SRGB);
                            mimage.SetProfile(processSettings.ImageColorProfile);
                        }
                        catch { };
                    }
                    // The int from the slider is cast to the unsigned type the library expects.
                    if (processSettings.bChangeImageQuality) mimage.Quality = (uint)processSettings.ImageQuality;

                    // The text is drawn inside a 1000 by 20 geometry placed by WatermarkGravity.
                    if (processSettings.bAddWatermark) mimage.Annotate(processSettings.WatermarkText, new MagickGeometry(1000, 20), processSettings.WatermarkGravity);


                    // Existence is checked again at write time, so a file that appeared after the
                    // preview is reported rather than overwritten.
                    if (!entry.FileNameNewExists)
                    {
                        mimage.Write(fullNewPath);
                        entry.Message = "Done";
                        entry.IsOK = "true";
                    }
                    else
                    {
                        entry.Message = "File already exists";
                        entry.IsOK = "false";
                    }

                }
            }
            catch (Exception ex)
            {
                // Any library or file system error is recorded on the entry, and the worker goes
                // on with the next one.
                entry.Message = ex.Message;
                entry.IsOK = "false";
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            bw_Cancel();
        }

        private void MoreImageOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            MoreImageOptionsButton.Visibility = Visibility.Collapsed;
            PanelMoreImageOptions.Visibility = Visibility.Visible;
        }

        private void ResizeDpiXTXT_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Each key press in the X box overwrites the Y box, so matching values are the default
            // and Y must be edited after X.
            ResizeDpiYTXT.Text = ResizeDpiXTXT.Text;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            // StaysOpen false closes the popup on the next click outside it. The content is
            // rebuilt on each click.
            PopupTags.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            PopupTags.PlacementTarget = button;
            PopupTags.StaysOpen = false;
            PopupTags.IsOpen = true;

            var po = new StackPanel();
            po.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            var po1 = new System.Windows.Controls.TextBlock();
            po1.Text = "$Artist $Album $Track $Song $Year $Bitrate";
            po.Children.Add(po1);

            PopupTags.Child = po;
        }

        private void RuleTextChanged(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any rule edit disables Process until the next preview refreshes the target names.
            ProcessBtn.IsEnabled = false;
        }

        private void RuleCheckboxClicked(object sender, RoutedEventArgs e)
        {
            ProcessBtn.IsEnabled = false;
        }






        /// <summary>
        /// Runs on the worker thread. The command is the one built at preview time, run through cmd
        /// /c with the source folder as the working directory.
        /// </summary>
        public void bw_RunScript(cListEntry entry)
        {
            var output = string.Empty;
            var errorOutput = string.Empty;


            entry.Message = "Executing script... ";

            // Without redirection a console window shows the output, and only completion is
            // recorded on the entry.
            if (!processSettings.CMDRedirect)
            {
                try
                {
                    using (var process = new Process
                    {
                        StartInfo = new ProcessStartInfo("cmd", "/c " + entry.ScriptToRun)
                        {
                            UseShellExecute = false,
                            WorkingDirectory = entry.FolderFrom //Where to start it in
                        }
                    })
                    {
                        process.Start();
                        // WaitForExit blocks the worker, so the scripts run one at a time in list
                        // order.
                        process.WaitForExit();

                        entry.Message = "Done";
                        // Success here means the process ran to exit; the exit code is not read.
                        entry.IsOK = "true";
                    }
                }
                catch (Exception e)
                {
                    entry.IsOK = "false";
                    entry.Message = e.Message;
                }
            }
            else
            {
                try
                {
                    using (var process = new Process
                    {
                        StartInfo = new ProcessStartInfo("cmd", "/c " + entry.ScriptToRun)
                        {
                            UseShellExecute = false, //False because we cant capture output apparently
                            CreateNoWindow = true,
                            WorkingDirectory = entry.FolderFrom, //Where to start it in
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        }
                    })
                    {
                        // Output lines arrive on other threads, so each is appended to Message
                        // through the UI dispatcher.
                        process.OutputDataReceived += (sender, e) =>
                        {
                            Dispatcher.BeginInvoke((Action)(() => {
                                entry.Message += e.Data + Environment.NewLine;
                            }));
                        };

                        process.ErrorDataReceived += (sender, e) =>
                        {
                            Dispatcher.BeginInvoke((Action)(() => {
                                entry.Message += e.Data + Environment.NewLine;
                            }));
                        };

                        process.Start();
                        // Asynchronous reading can begin only after Start, and it must begin so
                        // the redirected pipes are drained while the process runs.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        process.WaitForExit();

                        //Write output to the same spot
                        entry.Message = "Finished! " + Environment.NewLine + entry.Message;
                        entry.IsOK = "true";
                    }
                }
                catch (Exception e)
                {
                    entry.Message = e.Message;
                    entry.IsOK = "false";
                }
                
            }
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the worker runs, so the list is not cleared under it.
            FileCollection.Clear();
        }

        private void DG_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                try
                {
                    // FileDrop data is an array of full paths, which are handed to AddFiles
                    // unchanged.
                    string[] paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                    AddFiles(paths.ToList<string>(), "");

                }
                catch
                {
                    // The message text comes from an application resource looked up by key.
                    MyEventAggregator.InfoMessage(Application.Current.FindResource("MSG_F_DragDropFormatError").ToString());
                }
            }
        }
    }
}
