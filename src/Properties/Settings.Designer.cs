//------------------------------------------------------------------------------
// Settings of the program (user scope), kept in step with Settings.settings.
//------------------------------------------------------------------------------

namespace Melratra.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int AnimationLength {
            get {
                return ((int)(this["AnimationLength"]));
            }
            set {
                this["AnimationLength"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoExpandDropList {
            get {
                return ((bool)(this["AutoExpandDropList"]));
            }
            set {
                this["AutoExpandDropList"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BoldifyNumbers {
            get {
                return ((bool)(this["BoldifyNumbers"]));
            }
            set {
                this["BoldifyNumbers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CardReaderNotification {
            get {
                return ((bool)(this["CardReaderNotification"]));
            }
            set {
                this["CardReaderNotification"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CleanFilenames {
            get {
                return ((bool)(this["CleanFilenames"]));
            }
            set {
                this["CleanFilenames"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Column1Open {
            get {
                return ((bool)(this["Column1Open"]));
            }
            set {
                this["Column1Open"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Column2Open {
            get {
                return ((bool)(this["Column2Open"]));
            }
            set {
                this["Column2Open"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnClickToOpen {
            get {
                return ((bool)(this["ColumnClickToOpen"]));
            }
            set {
                this["ColumnClickToOpen"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CornerVisibility {
            get {
                return ((bool)(this["CornerVisibility"]));
            }
            set {
                this["CornerVisibility"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomThemePath {
            get {
                return ((string)(this["CustomThemePath"]));
            }
            set {
                this["CustomThemePath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DebugLastItem {
            get {
                return ((string)(this["DebugLastItem"]));
            }
            set {
                this["DebugLastItem"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DeletePrompt {
            get {
                return ((bool)(this["DeletePrompt"]));
            }
            set {
                this["DeletePrompt"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DragAsSystem {
            get {
                return ((bool)(this["DragAsSystem"]));
            }
            set {
                this["DragAsSystem"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("your@email.com")]
        public string EMail {
            get {
                return ((string)(this["EMail"]));
            }
            set {
                this["EMail"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FPClearItemOnDone {
            get {
                return ((bool)(this["FPClearItemOnDone"]));
            }
            set {
                this["FPClearItemOnDone"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FWAutoNewFF {
            get {
                return ((bool)(this["FWAutoNewFF"]));
            }
            set {
                this["FWAutoNewFF"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FavoritesBackupPath {
            get {
                return ((string)(this["FavoritesBackupPath"]));
            }
            set {
                this["FavoritesBackupPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double FileAgeLuma {
            get {
                return ((double)(this["FileAgeLuma"]));
            }
            set {
                this["FileAgeLuma"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double FileAgeSaturation {
            get {
                return ((double)(this["FileAgeSaturation"]));
            }
            set {
                this["FileAgeSaturation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("var")]
        public string FileAgeType {
            get {
                return ((string)(this["FileAgeType"]));
            }
            set {
                this["FileAgeType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("var")]
        public string FileSizeView {
            get {
                return ((string)(this["FileSizeView"]));
            }
            set {
                this["FileSizeView"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstStart {
            get {
                return ((bool)(this["FirstStart"]));
            }
            set {
                this["FirstStart"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FolderColumnsMode {
            get {
                return ((int)(this["FolderColumnsMode"]));
            }
            set {
                this["FolderColumnsMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public double FolderPanelWidth {
            get {
                return ((double)(this["FolderPanelWidth"]));
            }
            set {
                this["FolderPanelWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FoldersOnTopBrowser1 {
            get {
                return ((bool)(this["FoldersOnTopBrowser1"]));
            }
            set {
                this["FoldersOnTopBrowser1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FoldersOnTopBrowser2 {
            get {
                return ((bool)(this["FoldersOnTopBrowser2"]));
            }
            set {
                this["FoldersOnTopBrowser2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FoldersSortByNameAlways {
            get {
                return ((bool)(this["FoldersSortByNameAlways"]));
            }
            set {
                this["FoldersSortByNameAlways"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string Font {
            get {
                return ((string)(this["Font"]));
            }
            set {
                this["Font"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceSoftwareRendering {
            get {
                return ((bool)(this["ForceSoftwareRendering"]));
            }
            set {
                this["ForceSoftwareRendering"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HandleAllArchives {
            get {
                return ((bool)(this["HandleAllArchives"]));
            }
            set {
                this["HandleAllArchives"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HasVoted {
            get {
                return ((bool)(this["HasVoted"]));
            }
            set {
                this["HasVoted"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100,100,800,600")]
        public System.Windows.Rect HelpWindowPosition {
            get {
                return ((System.Windows.Rect)(this["HelpWindowPosition"]));
            }
            set {
                this["HelpWindowPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideTempFiles {
            get {
                return ((bool)(this["HideTempFiles"]));
            }
            set {
                this["HideTempFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150")]
        public double HistoryPanelHeight {
            get {
                return ((double)(this["HistoryPanelHeight"]));
            }
            set {
                this["HistoryPanelHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int HistoryPathsMax {
            get {
                return ((int)(this["HistoryPathsMax"]));
            }
            set {
                this["HistoryPathsMax"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InterceptClose {
            get {
                return ((bool)(this["InterceptClose"]));
            }
            set {
                this["InterceptClose"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InterceptPaste {
            get {
                return ((bool)(this["InterceptPaste"]));
            }
            set {
                this["InterceptPaste"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPro {
            get {
                return ((bool)(this["IsPro"]));
            }
            set {
                this["IsPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUWP {
            get {
                return ((bool)(this["IsUWP"]));
            }
            set {
                this["IsUWP"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ItemBorder {
            get {
                return ((double)(this["ItemBorder"]));
            }
            set {
                this["ItemBorder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("13")]
        public int ItemFontSize {
            get {
                return ((int)(this["ItemFontSize"]));
            }
            set {
                this["ItemFontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("17.33")]
        public double ItemHeight {
            get {
                return ((double)(this["ItemHeight"]));
            }
            set {
                this["ItemHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool KeepFolderDate {
            get {
                return ((bool)(this["KeepFolderDate"]));
            }
            set {
                this["KeepFolderDate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KeyColor {
            get {
                return ((string)(this["KeyColor"]));
            }
            set {
                this["KeyColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastError {
            get {
                return ((string)(this["LastError"]));
            }
            set {
                this["LastError"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPathLeft {
            get {
                return ((string)(this["LastPathLeft"]));
            }
            set {
                this["LastPathLeft"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPathRight {
            get {
                return ((string)(this["LastPathRight"]));
            }
            set {
                this["LastPathRight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LayoutMode {
            get {
                return ((int)(this["LayoutMode"]));
            }
            set {
                this["LayoutMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LicenseAccepted {
            get {
                return ((bool)(this["LicenseAccepted"]));
            }
            set {
                this["LicenseAccepted"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListFavorites {
            get {
                return ((string)(this["ListFavorites"]));
            }
            set {
                this["ListFavorites"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListPreviousTabs1 {
            get {
                return ((string)(this["ListPreviousTabs1"]));
            }
            set {
                this["ListPreviousTabs1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListPreviousTabs2 {
            get {
                return ((string)(this["ListPreviousTabs2"]));
            }
            set {
                this["ListPreviousTabs2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListRecentDestinations {
            get {
                return ((string)(this["ListRecentDestinations"]));
            }
            set {
                this["ListRecentDestinations"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListRecentPaths {
            get {
                return ((string)(this["ListRecentPaths"]));
            }
            set {
                this["ListRecentPaths"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaAudioRow1 {
            get {
                return ((bool)(this["MetaAudioRow1"]));
            }
            set {
                this["MetaAudioRow1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaDocumentRow1 {
            get {
                return ((bool)(this["MetaDocumentRow1"]));
            }
            set {
                this["MetaDocumentRow1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaDocumentRow2 {
            get {
                return ((bool)(this["MetaDocumentRow2"]));
            }
            set {
                this["MetaDocumentRow2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaExe {
            get {
                return ((bool)(this["MetaExe"]));
            }
            set {
                this["MetaExe"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaImageRow1 {
            get {
                return ((bool)(this["MetaImageRow1"]));
            }
            set {
                this["MetaImageRow1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaImageRow2 {
            get {
                return ((bool)(this["MetaImageRow2"]));
            }
            set {
                this["MetaImageRow2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaLink {
            get {
                return ((bool)(this["MetaLink"]));
            }
            set {
                this["MetaLink"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaMP3Row1 {
            get {
                return ((bool)(this["MetaMP3Row1"]));
            }
            set {
                this["MetaMP3Row1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaMP3Row2 {
            get {
                return ((bool)(this["MetaMP3Row2"]));
            }
            set {
                this["MetaMP3Row2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaOther {
            get {
                return ((bool)(this["MetaOther"]));
            }
            set {
                this["MetaOther"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaText {
            get {
                return ((bool)(this["MetaText"]));
            }
            set {
                this["MetaText"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("txt,log,ini,md,xml,json,cs,csv")]
        public string MetaTextExtensions {
            get {
                return ((string)(this["MetaTextExtensions"]));
            }
            set {
                this["MetaTextExtensions"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public double MetaTextHeight {
            get {
                return ((double)(this["MetaTextHeight"]));
            }
            set {
                this["MetaTextHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaVideoRow1 {
            get {
                return ((bool)(this["MetaVideoRow1"]));
            }
            set {
                this["MetaVideoRow1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NoNetAlphaleonis {
            get {
                return ((bool)(this["NoNetAlphaleonis"]));
            }
            set {
                this["NoNetAlphaleonis"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NumberOfCrashes {
            get {
                return ((int)(this["NumberOfCrashes"]));
            }
            set {
                this["NumberOfCrashes"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NumberOfRuns {
            get {
                return ((int)(this["NumberOfRuns"]));
            }
            set {
                this["NumberOfRuns"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double OCModeFilesColumnsDesiredWidth {
            get {
                return ((double)(this["OCModeFilesColumnsDesiredWidth"]));
            }
            set {
                this["OCModeFilesColumnsDesiredWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PixelScrolling {
            get {
                return ((bool)(this["PixelScrolling"]));
            }
            set {
                this["PixelScrolling"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-NoExit -Command \"Set-Location -LiteralPath '$CurrentPath'\"")]
        public string PowershellArguments {
            get {
                return ((string)(this["PowershellArguments"]));
            }
            set {
                this["PowershellArguments"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProgramVersion {
            get {
                return ((string)(this["ProgramVersion"]));
            }
            set {
                this["ProgramVersion"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RadarEnabled {
            get {
                return ((bool)(this["RadarEnabled"]));
            }
            set {
                this["RadarEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RemeberLastUsedBrowser {
            get {
                return ((bool)(this["RemeberLastUsedBrowser"]));
            }
            set {
                this["RemeberLastUsedBrowser"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SecondPanelUseIfWideEnough {
            get {
                return ((bool)(this["SecondPanelUseIfWideEnough"]));
            }
            set {
                this["SecondPanelUseIfWideEnough"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SecondPanelVisible {
            get {
                return ((bool)(this["SecondPanelVisible"]));
            }
            set {
                this["SecondPanelVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SettingsSaveLocal {
            get {
                return ((bool)(this["SettingsSaveLocal"]));
            }
            set {
                this["SettingsSaveLocal"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100,100,800,600")]
        public System.Windows.Rect SettingsWindowPosition {
            get {
                return ((System.Windows.Rect)(this["SettingsWindowPosition"]));
            }
            set {
                this["SettingsWindowPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShellUseNewThread {
            get {
                return ((bool)(this["ShellUseNewThread"]));
            }
            set {
                this["ShellUseNewThread"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowDates {
            get {
                return ((bool)(this["ShowDates"]));
            }
            set {
                this["ShowDates"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowFileExtension {
            get {
                return ((bool)(this["ShowFileExtension"]));
            }
            set {
                this["ShowFileExtension"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFolderScrollbars {
            get {
                return ((bool)(this["ShowFolderScrollbars"]));
            }
            set {
                this["ShowFolderScrollbars"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFullPath {
            get {
                return ((bool)(this["ShowFullPath"]));
            }
            set {
                this["ShowFullPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowHiddenFiles {
            get {
                return ((bool)(this["ShowHiddenFiles"]));
            }
            set {
                this["ShowHiddenFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowHistoryPanel {
            get {
                return ((bool)(this["ShowHistoryPanel"]));
            }
            set {
                this["ShowHistoryPanel"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowNotificationInTitleBar {
            get {
                return ((bool)(this["ShowNotificationInTitleBar"]));
            }
            set {
                this["ShowNotificationInTitleBar"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowSystemFiles {
            get {
                return ((bool)(this["ShowSystemFiles"]));
            }
            set {
                this["ShowSystemFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowThumbnails {
            get {
                return ((bool)(this["ShowThumbnails"]));
            }
            set {
                this["ShowThumbnails"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220")]
        public double SidePanelWidth {
            get {
                return ((double)(this["SidePanelWidth"]));
            }
            set {
                this["SidePanelWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileName")]
        public string SortFilesBy {
            get {
                return ((string)(this["SortFilesBy"]));
            }
            set {
                this["SortFilesBy"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ascending")]
        public System.ComponentModel.ListSortDirection SortFilesDirection {
            get {
                return ((System.ComponentModel.ListSortDirection)(this["SortFilesDirection"]));
            }
            set {
                this["SortFilesDirection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FolderName")]
        public string SortFoldersBy {
            get {
                return ((string)(this["SortFoldersBy"]));
            }
            set {
                this["SortFoldersBy"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ascending")]
        public System.ComponentModel.ListSortDirection SortFoldersDirection {
            get {
                return ((System.ComponentModel.ListSortDirection)(this["SortFoldersDirection"]));
            }
            set {
                this["SortFoldersDirection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TaskbarDisplayEnabled {
            get {
                return ((bool)(this["TaskbarDisplayEnabled"]));
            }
            set {
                this["TaskbarDisplayEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ask")]
        public string TaskmasterMode {
            get {
                return ((string)(this["TaskmasterMode"]));
            }
            set {
                this["TaskmasterMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public string ThemeName {
            get {
                return ((string)(this["ThemeName"]));
            }
            set {
                this["ThemeName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipDriveCtrlClick {
            get {
                return ((bool)(this["TipDriveCtrlClick"]));
            }
            set {
                this["TipDriveCtrlClick"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipPreview {
            get {
                return ((bool)(this["TipPreview"]));
            }
            set {
                this["TipPreview"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipRMB {
            get {
                return ((bool)(this["TipRMB"]));
            }
            set {
                this["TipRMB"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipTabDoubleclick {
            get {
                return ((bool)(this["TipTabDoubleclick"]));
            }
            set {
                this["TipTabDoubleclick"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAcrylic {
            get {
                return ((bool)(this["UseAcrylic"]));
            }
            set {
                this["UseAcrylic"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseArrowNavigation {
            get {
                return ((bool)(this["UseArrowNavigation"]));
            }
            set {
                this["UseArrowNavigation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseGoogleMaps {
            get {
                return ((bool)(this["UseGoogleMaps"]));
            }
            set {
                this["UseGoogleMaps"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMebibytes {
            get {
                return ((bool)(this["UseMebibytes"]));
            }
            set {
                this["UseMebibytes"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePowershell {
            get {
                return ((bool)(this["UsePowershell"]));
            }
            set {
                this["UsePowershell"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseShellContextMenuAsPrimary {
            get {
                return ((bool)(this["UseShellContextMenuAsPrimary"]));
            }
            set {
                this["UseShellContextMenuAsPrimary"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowDock {
            get {
                return ((bool)(this["WindowDock"]));
            }
            set {
                this["WindowDock"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public double WindowDockWidth {
            get {
                return ((double)(this["WindowDockWidth"]));
            }
            set {
                this["WindowDockWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowMaximized {
            get {
                return ((bool)(this["WindowMaximized"]));
            }
            set {
                this["WindowMaximized"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public System.Windows.Rect WindowPosition {
            get {
                return ((System.Windows.Rect)(this["WindowPosition"]));
            }
            set {
                this["WindowPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Workdrive {
            get {
                return ((string)(this["Workdrive"]));
            }
            set {
                this["Workdrive"] = value;
            }
        }
    }
}
