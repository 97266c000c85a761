using Melratra.Properties;
using Reactive.EventAggregator;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace Melratra
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            ProgramStartTime = DateTime.Now;

            Application.Current.DispatcherUnhandledException += app_DispatcherUnhandledException;

            // The panes open where they were closed. The paths are set before the bindings of
            // InitializeComponent, so every control bound to them starts with them;
            // UpdateCurrentPathText is made for this early call.
            mPathBinder1 = new Tuple<string, string>(Settings.Default.LastPathLeft, "");
            mPathBinder2 = new Tuple<string, string>(Settings.Default.LastPathRight, "");

            // Messages are published from worker threads too, and by the controls while they are
            // built; the message strip shows them on the window's thread once it exists.
            eventBus = new EventAggregator();
            MyEventAggregator.MessageAggregator = eventBus;
            eventBus.GetEvent<MessageEvent>().ObserveOn(Dispatcher).Subscribe(BroadMessage);

            // Rows of folders show this until their own icon is extracted.
            FolderIconDefault = new cIcon2().GetFolderIcon(Environment.SystemDirectory, false);

            InitializeComponent();

            // Pane 1 is the one in use until the user picks another; the window's own handlers
            // (state changes, focus) read it from the start.
            SetLastUsedFFControlLB(1);

            // The types shown as text (strip and preview), from the setting's comma-separated list.
            MetaTextExtensions = Settings.Default.MetaTextExtensions.ToString()
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().TrimStart('.').ToLowerInvariant()).ToList();

            DelWorker = new cDeleteWorker();
            DelWorker.Del_OnFinish += (s, a) =>
            {
                int errors = DelWorker.GetTotalErrors();
                if (errors > 0) MyEventAggregator.TwoMessages(false, "", string.Format((string)FindResource("MSG_DeleteErrors"), errors));
            };
            ItemsToDelete = new StringCollection();
            CurrentPopupOpen = string.Empty;

            MyWindowPreview = new WindowPreview();
            MyWindowPreview.ClosingResponse += MyWindowPreview_ClosingResponse;

            // Registered for the window handle in thiswindow_Loaded.
            Notifications = new ShellNotifications();

            PopupContextMenu.CustomPopupPlacementCallback = popupFixContextMenu;
            PopupBlank.CustomPopupPlacementCallback = popupFixCentered;
            PopupToDo.CustomPopupPlacementCallback = popupFixCentered;
            PopupNewFile.CustomPopupPlacementCallback = popupFixCentered;
            PopupNewFolder.CustomPopupPlacementCallback = popupFixCentered;
            PopupDelete.CustomPopupPlacementCallback = popupFixCentered;
            PopupColor.CustomPopupPlacementCallback = popupFix;
            // Rename and duplicate sit over the item's name, past its icon.
            PopupRename.CustomPopupPlacementCallback = popupFixLeftOffset;
            PopupDuplicate.CustomPopupPlacementCallback = popupFixLeftOffset;
            // The floating columns open left of pane 1, as wide as the screen allows there.
            PopupColumns.CustomPopupPlacementCallback = popupFixRightOnLeft;

            Activated += async (sender, e) => await Main_OnActivate();
        }

        public Tuple<string, string> mPathBinder1
        {
            get { return (Tuple<string, string>)GetValue(mPathBinderProperty1); }
            set { SetValue(mPathBinderProperty1, value); }
        }

        public Tuple<string, string> mPathBinder2
        {
            get { return (Tuple<string, string>)GetValue(mPathBinderProperty2); }
            set { SetValue(mPathBinderProperty2, value); }
        }

        private static void OnPathChanged1(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            MainWindow window = (MainWindow)o;
            Tuple<string, string> path = args.NewValue as Tuple<string, string>;
            if (path == null) return;
            window.UpdateCurrentPathText(path.Item1);
            window.UpdateWindowTitle(1);
            // A new folder is listed unfiltered (FFControl.OpenPath), so its filter bar closes.
            if (window.isFilterPanelVisible(1)) window.FilterClear(1);
        }

        private static void OnPathChanged2(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            MainWindow window = (MainWindow)o;
            Tuple<string, string> path = args.NewValue as Tuple<string, string>;
            if (path == null) return;
            window.UpdateCurrentPathText(path.Item1);
            window.UpdateWindowTitle(2);
            // A new folder is listed unfiltered (FFControl.OpenPath), so its filter bar closes.
            if (window.isFilterPanelVisible(2)) window.FilterClear(2);
        }
    }
}
