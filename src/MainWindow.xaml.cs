/*
 * Part of the main window class: it holds the window's shared state (icon caches, extension lists,
 * cursors, pointer and timing fields, file system and device watchers, preview and column windows)
 * and handles exceptions raised on the UI dispatcher. app_DispatcherUnhandledException searches
 * the exception text for known substrings to choose a message for the user. In some cases it also
 * changes a saved setting for the next launch, then passes the text to cLog to prepare an error
 * report. NumberOfCrashReports and IsCrashing persist between calls, so only the first exception
 * handled here shows a dialog and prepares a report. Later ones are marked handled and dropped.
 */
using Alphaleonis.Win32.Filesystem;
using Jam.Shell;
using Reactive.EventAggregator;
using SevenZip;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Clipboard = System.Windows.Clipboard;
using Color = System.Drawing.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Control = System.Windows.Controls.Control;
using DataObject = System.Windows.DataObject;
using DateTime = System.DateTime;
using DragEventArgs = System.Windows.DragEventArgs;
using File = Alphaleonis.Win32.Filesystem.File;
using ListBox = System.Windows.Controls.ListBox;
using Path = System.IO.Path;
using Thread = System.Threading.Thread;

namespace Melratra
{
    public partial class MainWindow : Window
    {

        public static TextData textData;





        public static System.Windows.Media.ImageSource FolderIconDefault;

        private int totalrows;

        public EventAggregator eventBus;


        private Alphaleonis.Win32.Filesystem.DriveInfo myDrive;


        /// <summary>
        /// keybd_event from user32 synthesizes a key press or release: bVk is the virtual-key code,
        /// bScan the hardware scan code and dwFlags selects options such as key-up. It returns
        /// nothing, so a failed call is not reported to the caller.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);



        public cDeleteWorker DelWorker;

        /// <summary>
        /// This value is written into the report that SendError builds.
        /// </summary>
        private string CurrentPopupOpen;
        private ListBox LastUsedFFControlLB;

        #region Properties

        /// <summary>
        /// A list of all the icons we have.  This dictionary relates the type of icon to its ImageSource.
        /// </summary>
        public static ConcurrentDictionary<string, ImageSource> IconCollection { get; set; } =
            new ConcurrentDictionary<string, ImageSource>();

        /// <summary>
        /// icon types for which icon generation is randomly crashing.  Ignore these.
        /// </summary>
        public static ConcurrentDictionary<string, bool> IconBlacklist { get; set; } =
            new ConcurrentDictionary<string, bool>();


        /// <summary>
        /// Unlike IconCollection and IconBlacklist, this is a plain List&lt;string&gt;, which gives
        /// no synchronization of its own if several threads read and write it.
        /// </summary>
        public static System.Collections.Generic.List<string> PlayMediaExtensions =
                    new System.Collections.Generic.List<string>();

        public static System.Collections.Generic.List<string> MetaTextExtensions { get; set; } =
            new System.Collections.Generic.List<string>();



        #endregion
        /// <summary>
        /// Starts as null, so code reading it must allow for no image having been set.
        /// </summary>
        public BitmapImage DLLImage { get; set; } = null;






        /// <summary>
        /// NoInlining keeps the JIT from inlining this method, so it always runs as its own stack
        /// frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void app_DispatcherUnhandledException(object sender,
                System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Gate against re-entry: once one exception has gone through this handler, every later
            // one is marked handled and ignored. The dispatcher keeps running, and no further
            // dialogs or reports appear.
            if (NumberOfCrashReports > 0)
            {
                e.Handled = true;
                return;
            }
            // The count is raised before any dialog opens because MessageBox.Show runs a modal
            // message loop, and a second dispatcher exception can arrive while it is open. The
            // raised count makes that nested call return at once.
            NumberOfCrashReports++;

            // A new cLog is made for each call and used for prepareErrorReport at the end. GPU and
            // settings lookups go through static cLog members instead.
            cLog mycLog = new cLog();


            // The full ToString text, with type names and stack trace, is what the checks below
            // search. Only the first matching branch in the else-if chain runs.
            string ex = e.Exception.ToString();

            string myInnerExceptionMessage;
            // Falls back to a fixed sentence, so the report never gets a null inner message.
            if (e.Exception.InnerException == null)
                myInnerExceptionMessage = "No inner exception information.";
            else
            {
                myInnerExceptionMessage = e.Exception.InnerException.Message;
            }


            // For render-thread failures, ForceSoftwareRendering is set for the next launch
            // whatever the GPU name is. The GPU name only chooses which message is shown.
            if (ex.Contains("System.Windows.Media.Composition.DUCE") || ex.Contains("UCEERR_RENDERTHREADFAILURE"))
            {
                string GPU = cLog.GetGPU();
                if (GPU.Contains("VMware"))
                    System.Windows.MessageBox.Show(
                    "Since this program uses DirectX for rendering and VMware does not support it correctly, this has resulted in program crash." +
                    System.Environment.NewLine + "Switching to Software Rendering on the next program launch.");
                else
                    System.Windows.MessageBox.Show("Crashed on window layout drawing. " + System.Environment.NewLine +
                                                   "Updating Graphic drivers might fix this." + System.Environment.NewLine +
                                                   System.Environment.NewLine + "Switching to Software Rendering on the next program launch.");

                // Saving settings can throw. Here the error is swallowed, so the report below is
                // still prepared.
                try
                {
                    Properties.Settings.Default.ForceSoftwareRendering = true;
                    Properties.Settings.Default.Save();
                }
                catch { }
            }

            else if (ex.Contains("System.Windows.Controls.VirtualizingStackPanel.ExtendViewport"))
            {

                System.Windows.MessageBox.Show("Crashed on window layout drawing. " + System.Environment.NewLine +
                    "Updating Graphic drivers might fix this." + System.Environment.NewLine + e.Exception.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));
            }
            else if (ex.Contains("System.Windows.Window.ApplyTaskbarItemInfo"))
            {
                System.Windows.MessageBox.Show("Some essential Windows files are missing. It may be that some program you have installed or uninstalled has modified Windows Taskbar. One Commander and some other programs may not work correctly. " + System.Environment.NewLine + "Disabling use of Taskbar (Progress bar) for the next program run.");
                Melratra.Properties.Settings.Default.TaskbarDisplayEnabled = false;
                Melratra.Properties.Settings.Default.Save();
                // Shutdown is requested only after TaskbarDisplayEnabled is saved, so the next run
                // starts with the taskbar display off. This method still continues to the report
                // code below.
                System.Windows.Application.Current.Shutdown();
            }
            else if (ex.Contains(@"CheckInvalidPathChars"))
            {
                System.Windows.MessageBox.Show("The folder you were browsing contains filenames with invalid characters for Windows OS. Are the files created on Windows PC? Please report what was the character the filename had at bug@filemanager.example");
            }
            else if (ex.Contains("System.Configuration.ConfigurationErrorsException"))
            {
                // This branch only shows a message and changes no setting.
                System.Windows.MessageBox.Show("No space on the system disk");
            }
            else if (ex.Contains("checkInvalidPathChars"))
            {
                // This check differs from the CheckInvalidPathChars one above only in letter case.
                // string.Contains compares ordinally and case-sensitively, so each matches
                // different exception text.
                System.Windows.MessageBox.Show("Program crashed because the browsed folder contains files/folders that contain names with characters that are not supported by Windows. For example some filesystems support ':' in filename but not Windows. Please remove/rename files with invalid characters in some other program");
            }
            else if (ex.Contains("RenderMessageHandlerCore"))
            {
                string GPU = cLog.GetGPU();
                if (GPU.Contains("VMware"))
                {
                    // A message is shown and the switch saved only when the GPU name has the same
                    // marker as in the render-thread branch and software rendering is not yet
                    // forced. Otherwise this branch is silent and only the report below is made.
                    if (!Properties.Settings.Default.ForceSoftwareRendering)
                    {
                        System.Windows.MessageBox.Show("Since this program uses DirectX for rendering and VMware does not support it correctly, this has resulted in program crash. OC is turning off hardware acceleration for itself on the next start but this might not help. Try updating VM and GPU drivers.");
                        Properties.Settings.Default.ForceSoftwareRendering = true;
                        Properties.Settings.Default.Save();
                    }
                }
            }
            else if (ex.Contains("Private Directory Data"))
            {
                System.Windows.MessageBox.Show("The HFS+ / Mac file system is not supported because file/folder names contain characters which are not supported on Windows OS");
            }
            else if (ex.Contains("Jam.Shell.ShellFilePreview"))
            {
                System.Windows.MessageBox.Show("Preview Handler Crashed. Please send an email to support@filemanager.example with the information on what file type you were trying to preview?");
            }
            else if (ex.Contains("TrueType"))
            {
                System.Windows.MessageBox.Show("Only TrueType fonts are supported. Reverting to Segoe UI.");
                Melratra.Properties.Settings.Default.Font = "Segoe UI";
            }



            if (IsCrashing)
            {
                // Passes true and no additional info, so this report lacks the batch worker
                // details gathered in the other branch.
                mycLog.prepareErrorReport(ex, myInnerExceptionMessage, ProgramStartTime, true, "");
            }
            else
            {
                // On the first exception processed here, IsCrashing is still false, so this branch
                // runs.
                IsCrashing = true;
                string myAdditionalInfo;
                myAdditionalInfo = "Additional Info:" + Environment.NewLine;
                // BatchWorker state is read through MyTaskmasterControl, so that control and its
                // worker must exist when this line runs.
                myAdditionalInfo += @"BatchWorker.IsWorking: " + MyTaskmasterControl.BatchWorker.IsWorking + Environment.NewLine;
                myAdditionalInfo += @"BatchWorker.ListCollection.Count: " + MyTaskmasterControl.BatchWorker.ListCollection.Count() + Environment.NewLine;
                // Marking the exception handled stops WPF from ending the application over it, so
                // the program keeps running after the report is prepared.
                e.Handled = true;
                mycLog.prepareErrorReport(ex, myInnerExceptionMessage, ProgramStartTime, false, myAdditionalInfo);
            }


        }


        /// <summary>
        /// Builds a plain-text report headed "Double crash". It holds the window's Width, Height
        /// and WindowState, the open popup name, all settings from cLog.GetAllSettings, and then
        /// errorToSend. cLog.SendReport receives it together with errorType.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendError(string errorToSend, string errorType)
        {
            string ToSend = "Double crash" + System.Environment.NewLine;
            ToSend += @"Width : " + thiswindow.Width + System.Environment.NewLine;
            ToSend += @"Height : " + thiswindow.Height + System.Environment.NewLine;
            ToSend += @"State : " + thiswindow.WindowState + System.Environment.NewLine;
            // Concatenating a null CurrentPopupOpen adds an empty string, so the line still
            // appears with no value.
            ToSend += @"Popup Open : " + CurrentPopupOpen + System.Environment.NewLine;

            ToSend += cLog.GetAllSettings();
            ToSend += errorToSend + System.Environment.NewLine;
            cLog.SendReport("no", ToSend, errorType);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ColorsUpdate()
        {
        }


        /// <summary>
        /// These two instance fields are shared across calls to the exception handler: the count
        /// gates re-entry, and IsCrashing picks which report branch runs.
        /// </summary>
        int NumberOfCrashReports = 0;

        bool IsCrashing = false;


        /// <summary>
        /// Passed to every error report. It holds DateTime's default value unless it was set before
        /// the crash.
        /// </summary>
        DateTime ProgramStartTime;

        /// <summary>
        /// Wraps the Win32 handle of the WPF window, through which native window messages can be
        /// hooked.
        /// </summary>
        HwndSource hWndSource;


        /// <summary>
        /// One shared no-op Action, so a caller that needs a do-nothing delegate does not have to
        /// allocate a new one.
        /// </summary>
        private static System.Action EmptyDelegate = delegate { };

        /// <summary>
        /// Registers an attached bool property named ValidDrag with a default of false. The WPF
        /// property system knows it by that registered name, not by the field name.
        /// </summary>
        public static readonly System.Windows.DependencyProperty mPathBinderProperty1 =
            System.Windows.DependencyProperty.RegisterAttached("ValidDrag", typeof(bool),
                typeof(MainWindow), new System.Windows.FrameworkPropertyMetadata(false));

        /// <summary>
        /// The attached string property FormatObjectString defaults to an empty string, not null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty mPathBinderProperty2 =
            System.Windows.DependencyProperty.RegisterAttached("FormatObjectString", typeof(string),
                typeof(MainWindow), new System.Windows.FrameworkPropertyMetadata(string.Empty));


        System.Windows.Input.Cursor customCursor;

        System.Windows.Input.Cursor CursorCopy;
        System.Windows.Input.Cursor CursorMove;
        System.Windows.Input.Cursor CursorUnknownOperation;

        System.Windows.Point startPoint;


        System.Windows.Controls.ListBoxItem startPointItem;

        DateTime DragStartTime;

        int dragcount = 0;

        AdornerItem _adornerItem;

        StringCollection ItemsToDelete;

        AdornerPopup _adornerpopup;




        System.ComponentModel.BackgroundWorker FSMonitorWorker;

        FSW fsw;


        /// <summary>
        /// A WMI event watcher, and next to it a handler of the delegate type its EventArrived
        /// event takes.
        /// </summary>
        System.Management.ManagementEventWatcher USBWatcher;
        System.Management.EventArrivedEventHandler adu;

        string tempArchive;

        ShellNotifications Notifications;


        int ClipboardOldDataHash = 0;


        LayoutModes LayoutMode;



        /// <summary>
        /// System.Threading.Timer callbacks run on thread-pool threads, so any UI work they do must
        /// be marshalled to the dispatcher.
        /// </summary>
        System.Threading.Timer FSWTimer;

        long RadarFlushCount;

        ColumnsUserControl myColumnUserControl1;
        ColumnsUserControl myColumnUserControl2;

        WindowColumns windowColumns;

        bool PopupColumnsWasOpen = false;

        private string WindowTitle;

        private WindowPreview MyWindowPreview;

        bool bPreviewShownBefore = false;

        private WindowFileProcessor windowFileProcessor;

    }
}
