/*
 * Shows a preview of the selected file or folder inside a zoomable, drag-scrollable viewer. The
 * preview is a decoded image, a media player, a shell preview handler or plain text. Setting the
 * file property starts loadImage, which plays media types directly and hands everything else to a
 * background task. That task fetches a shell thumbnail, then decodes the file as an image on the
 * UI thread, and falls back to PreviewOther when decoding fails. Each request pushes its path onto
 * PreviewStack, and every queued UI callback first checks that the stack is empty, so results for
 * a file the user has already left are dropped. PreviewFolder follows the same stack protocol to
 * fill in folder details.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Animation;
using System.Security.AccessControl;
using System.Security.Principal;


using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Melratra;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;

namespace Melratra
{
    public partial class PreviewControl
    {
        #region "UI"
        /// <summary>
        /// Viewport centre in grid coordinates, recorded on each zoom change; the scroll handler
        /// uses it to keep that point centred when no mouse position was recorded.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        /// <summary>
        /// Mouse position over the grid, captured on a wheel zoom so the next extent change can
        /// keep the point under the cursor fixed; it is reset to null once used.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Last mouse position during a drag-to-pan; non-null only between button down inside the
        /// viewport and button up.
        /// </summary>
        private Point? lastDragPoint;

        /// <summary>
        /// Shell preview host, created only when neither the UWP nor the acrylic setting is on;
        /// while it is null, PreviewOther and TryToOpenInSFP use the thumbnail and text paths
        /// instead.
        /// </summary>
        private Jam.Shell.ShellFilePreview SFP;

        Boolean mediaPlayerIsPlaying = false;
        /// <summary>
        /// True while the progress thumb is being dragged, so the one-second timer does not move
        /// the thumb under the user.
        /// </summary>
        Boolean userIsDraggingSlider = false;
        /// <summary>
        /// Path of the last file loadImage accepted; a repeat request for the same path returns
        /// early, so handlers that want a forced reload empty it first.
        /// </summary>
        public string PreviewImageLastLoaded = "";
        /// <summary>
        /// Static, so one lock is shared by every PreviewControl instance; it keeps pushes atomic
        /// with the workers' pop-and-clear.
        /// </summary>
        private static readonly object PreviewStackLock = new object();
        /// <summary>
        /// Paths that have been requested but not yet taken by a worker. A worker takes only the
        /// newest and discards the rest, and UI callbacks treat a non-empty stack as a sign that a
        /// newer request is pending.
        /// </summary>
        private ConcurrentStack<string> PreviewStack = new ConcurrentStack<string>();

        /// <summary>
        /// Path the latest background worker popped; thumbnail callbacks compare against it to skip
        /// results for other files.
        /// </summary>
        public string ImageToShow = "";

        /// <summary>
        /// Wires the pan and zoom handlers, builds the shell preview only when the settings allow
        /// it, sets the media element to manual control and starts the progress timer.
        /// </summary>
        public PreviewControl()
        {
            InitializeComponent();

            scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
            scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            scrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;
            scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            scrollViewer.MouseMove += OnMouseMove;
            slider.ValueChanged += OnSliderValueChanged;

            // The shell preview control is created only when both settings are off; otherwise SFP
            // stays null for the life of the control.
            if (!Melratra.Properties.Settings.Default.IsUWP && !Melratra.Properties.Settings.Default.UseAcrylic)
            {
                SFP = new Jam.Shell.ShellFilePreview();
                SFP.LoadPreview += SFP_LoadPreview;
                FormsHost.Child = SFP;
            }
            // In UWP mode the tab that hosts the shell preview is hidden.
            if (Melratra.Properties.Settings.Default.IsUWP)
            {
                TabActiveX.Visibility = Visibility.Collapsed;
            }

            MediaElementCreate();

            // The timer runs on the dispatcher, so its tick can touch the media element and slider
            // directly.
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {

            // The slider is synced only for a loaded source with a known duration, and not while
            // the user drags or holds the left button, so a seek in progress is not overwritten.
            if ((ME.Source != null) && (ME.NaturalDuration.HasTimeSpan) && (!userIsDraggingSlider) && (Mouse.LeftButton != MouseButtonState.Pressed))
            {
                sliProgress.Minimum = 0;
                sliProgress.Maximum = ME.NaturalDuration.TimeSpan.TotalSeconds;
                sliProgress.Value = ME.Position.TotalSeconds;
            }
        }

        private void sliProgress_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            userIsDraggingSlider = true;
        }

        /// <summary>
        /// Seeks once the drag ends, not on every value change, so the player is not repositioned
        /// continuously while dragging.
        /// </summary>
        private void sliProgress_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            userIsDraggingSlider = false;
            ME.Position = TimeSpan.FromSeconds(sliProgress.Value);
        }

        /// <summary>
        /// Also seeks on a plain click on the progress bar, where no drag events fire.
        /// </summary>
        private void sliProgress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            userIsDraggingSlider = false;
            ME.Position = TimeSpan.FromSeconds(sliProgress.Value);
        }

        private void sliProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// Event raised on mouse move in scrollviewer
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Only active while a drag started inside the viewport is in progress.
            if (lastDragPoint.HasValue)
            {
                Point posNow = e.GetPosition(scrollViewer);

                // The delta is in viewport pixels; moving the mouse right by 30 scrolls the
                // content left by 30, so the image follows the pointer.
                double dX = posNow.X - lastDragPoint.Value.X;
                double dY = posNow.Y - lastDragPoint.Value.Y;

                // Storing the new point makes each move apply only its own increment rather than
                // the total since the press.
                lastDragPoint = posNow;

                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
            }
        }

        /// <summary>
        /// Event raised on left mouse down in scroll viewer
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePos = e.GetPosition(scrollViewer);
            // Presses on the scrollbar area fall outside the viewport size and are ignored, so the
            // scrollbars keep working.
            if (mousePos.X <= scrollViewer.ViewportWidth && mousePos.Y < scrollViewer.ViewportHeight) //make sure we still can use the scrollbars
            {
                scrollViewer.Cursor = Cursors.SizeAll;
                lastDragPoint = mousePos;
                // Capture keeps mouse moves and the release coming to the viewer even when the
                // pointer leaves it during the drag.
                Mouse.Capture(scrollViewer);
            }
        }

        /// <summary>
        /// Event raised on mouse wheel in scroll viewer
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Recorded before the zoom so the extent change that follows can keep this grid point
            // under the cursor.
            lastMousePositionOnTarget = Mouse.GetPosition(grid);

            // Each wheel event changes the zoom by exactly one step whatever its delta size; a
            // delta of zero changes nothing.
            if (e.Delta > 0)
            {
                slider.Value += 1;
            }
            if (e.Delta < 0)
            {
                slider.Value -= 1;
            }

            // Marked handled so the scroll viewer does not also scroll the content on the wheel.
            e.Handled = true;
        }

        /// <summary>
        /// Event raised on mouse up in scrollviewer
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Wired to both the tunnelling and bubbling release events, so a drag ends even if a
            // child element handles the bubbling one.
            scrollViewer.Cursor = Cursors.Arrow;
            scrollViewer.ReleaseMouseCapture();
            lastDragPoint = null;
        }
   
        /// <summary>
        /// Event raised when scale slider value is changed
        /// </summary>
        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            scaleTransform.ScaleX = e.NewValue;
            scaleTransform.ScaleY = e.NewValue;
            // The centre is taken right after the scale changes and before layout runs, so it
            // still describes the point that was centred at the old scale.
            var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
            lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, grid);
        }

        /// <summary>
        /// Event raised when scrollViewer scrolls
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Because this call is delayed, and the layout might be changed already, we 
            // check that there were real changes in offset, before redoing the layout. 
            // In addition, we check that scrolling docks in the middle (both directions).

            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {     
                // Zoom anchoring: the mouse point from a wheel zoom wins; otherwise the recorded
                // viewport centre is used; with neither, the offsets are left alone.
                Point? targetBefore = null;
                Point? targetNow = null;
                    
                if (!lastMousePositionOnTarget.HasValue)
                {
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow = scrollViewer.TranslatePoint(centerOfViewport, grid);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    // The pointer position before and after the extent change is compared in grid
                    // coordinates, so any drift shows how far content moved under the cursor.
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(grid);

                    // Cleared so later extent changes, such as resizing, fall back to centre
                    // anchoring instead of reusing a stale mouse point.
                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // Converts grid units to extent pixels. With grid.Width 500 and ExtentWidth
                    // 1500 the factor is 3, so a 10-unit drift moves the offset by 30 pixels.
                    double multiplicatorX = e.ExtentWidth / grid.Width;
                    double multiplicatorY = e.ExtentHeight / grid.Height;

                    double newOffsetX = scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    double newOffsetY = scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // grid.Width or grid.Height left unset is NaN, which makes the offsets NaN;
                    // the method then exits without scrolling.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    scrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        #region #attached FileData property
        /// <summary>
        /// Attached property, binds this preview with a FileData instance
        /// </summary>
        public FileData file
        {
            get { return (FileData)GetValue(fileProperty); }
            set { SetValue(fileProperty, value); }
        }

        /// <summary>
        /// A change to this property goes through OnMyDataChanged, which starts loadImage for any
        /// non-null value; setting null, as Clear does, only clears.
        /// </summary>
        public static readonly DependencyProperty fileProperty =
            DependencyProperty.Register("file", typeof(FileData), typeof(PreviewControl), new UIPropertyMetadata(OnMyDataChanged));

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PreviewControl instance = obj as PreviewControl;            
            
            if (instance.file == null) { return; }
            instance.loadImage();
        }

        /// <summary>
        /// Image shown in the image tab; worker callbacks set it only when no newer request is
        /// pending.
        /// </summary>
        public static readonly DependencyProperty FirstFileInCollectionProperty =
          DependencyProperty.Register("FirstFileInCollection",
          typeof(ImageSource),
          typeof(PreviewControl), new UIPropertyMetadata(null));

        public ImageSource FirstFileInCollection
        {
            get { return (ImageSource)GetValue(FirstFileInCollectionProperty); }
            set { SetValue(FirstFileInCollectionProperty, value); }
        }


        #endregion

        /// <summary>
        /// A full clear also drops the file, the image and the media. A partial clear keeps them
        /// and resets only texts, the GPS button and the shell preview host. Both forms empty
        /// PreviewImageLastLoaded, so the same path can load again.
        /// </summary>
        public void Clear(Boolean fullclear = true)
        {
            if (fullclear)
            {
                this.file = null;
                FirstFileInCollection = null;
                ME.Close();
            }
            PreviewImageLastLoaded = "";
            TextPreview.Text = "";
            txtFilePath.Text = "";
            ActiveXMessage2.Text = "";
            GPSButton.Visibility = Visibility.Collapsed;
            FormsHost.Visibility = Visibility.Hidden;
            
            if (SFP != null) SFP.Clear();
        }

        /// <summary>
        /// Entry point for every file preview. It runs on the UI thread and does only cheap work
        /// there: media types play at once, and all other types go to a background task on
        /// FactoryPreview.factory.
        /// </summary>
        private void loadImage()
        {

            var fileTabSelectedIndex = tabControl.SelectedIndex;

            GPSButton.Visibility = Visibility.Collapsed;
            if (this.file == null) return;

            if (!cHelperFiles.Check(this.file.FullPath))
            {
                Clear();
                return;
            }

            FileData item = this.file.ShallowCopy();
            // The zoom resets even when the same path is requested again and the method then
            // returns early.
            slider.Value = 1;

            // A repeat request for the file already shown does nothing more; callers that want a
            // reload empty PreviewImageLastLoaded first.
            if (PreviewImageLastLoaded == item.FullPath) { return; }
            PreviewImageLastLoaded = item.FullPath;

            // The loading text shows only once a load really starts; the early returns above
            // leave it as it was.
            PreviewLoadingText.Visibility = Visibility.Visible;
            Clear(false);
            // The path is pushed before any work starts, so background tasks for earlier files see
            // a non-empty stack and discard their results. Pushes and the workers' pop-and-clear
            // take PreviewStackLock, so no newer path is cleared unseen.
            lock (PreviewStackLock) PreviewStack.Push(item.FullPath);

            // Only the file name is shown, not the full path.
            txtFilePath.Text = Alphaleonis.Win32.Filesystem.Path.GetFileName(item.FullPath);

            String imgcur;

            // Extension matching is exact and case-sensitive against FileType; these types,
            // including animated gifs, play in the media element instead of being decoded as
            // images.
            if (item.FileType == "gif" ||
                item.FileType == "avi" ||
                item.FileType == "mp4" ||
                item.FileType == "mov" ||
                item.FileType == "mkv" ||
                item.FileType == "m4v" ||
                item.FileType == "3gp" ||
                item.FileType == "3g2" ||
                item.FileType == "wmv2" ||
                item.FileType == "wmv3" ||
                item.FileType == "wmva" ||
                item.FileType == "wvc1" ||
                item.FileType == "h264" ||
                item.FileType == "h263" ||
                item.FileType == "wav" ||
                item.FileType == "mp3" ||
                item.FileType == "aiff" ||
                item.FileType == "ogg" ||
                item.FileType == "fac" ||
                item.FileType == "aac" ||
                item.FileType == "flac" ||
                item.FileType == "m4a" ||
                item.FileType == "wmv" )
            {
                // The media branch returns without starting a worker, so the path it pushed stays
                // on the stack until the next worker pops and clears it.
                TryOpenAsGIF(item.FullPath);
                ME.Visibility = Visibility.Visible;

                FirstFileInCollection = null;
               

                PreviewLoadingText.Visibility = Visibility.Collapsed;
                tabControl.SelectedIndex = 0;
                MEControls.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                ME.Visibility = Visibility.Collapsed;
                MEControls.Visibility = Visibility.Collapsed;

                // Any media still open from a previous file is closed before a non-media preview
                // starts.
                ME.Close();
            }

            // Captured by the worker's closures; it becomes true only when the shell thumbnail is
            // non-null and is passed by value into PreviewAsImage2 and PreviewOther.
            bool previewsuccessfull = false;
                                                                     
            // Several requests may queue tasks; each one takes the newest path and empties the
            // stack, so older queued tasks find it empty and return at once.
            System.Threading.Tasks.Task t = FactoryPreview.factory.StartNew(() =>
            {
                bool success;
                lock (PreviewStackLock)
                {
                    // The popped path may be newer than this task's item; ImageToShow then differs
                    // from item.FullPath and this task's callback is dropped.
                    success = PreviewStack.TryPop(out imgcur);
                    PreviewStack.Clear();
                }
                if (success == false) { return; }
                ImageToShow = imgcur;
                try
                {
                    #region Use Shell PIDL
                    // The thumbnail is fetched off the UI thread; its result is applied only
                    // inside the dispatched action.
                    var tempimg = item.GetThumbnail();
                    Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    // Both checks run on the UI thread when the action executes;
                                    // either a newer pending request or a different chosen path
                                    // makes this result stale.
                                    if (PreviewStack.Count != 0) return;
                                    if (item.FullPath != ImageToShow) return;
                                    FirstFileInCollection = tempimg;

                                    if (FirstFileInCollection != null)
                                    {
                                        previewsuccessfull = true;
                                        PreviewImageControls.Visibility = Visibility.Visible;
                                        this.tabControl.SelectedIndex = 0;
                                    }                                    

                                    // Runs inside the dispatched action, so the full image decode
                                    // happens on the UI thread after the thumbnail has been shown.
                                    PreviewAsImage2(previewsuccessfull, item);
                                }), System.Windows.Threading.DispatcherPriority.Background);
                    #endregion Use Shell PIDL
                }
                catch (UnauthorizedAccessException)
                {
                    // An access failure only reports the message and hides the loading text; no
                    // fallback preview is tried.
                    Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                MyEventAggregator.TwoMessages(false, "", "Access to the file denied!");
                                PreviewLoadingText.Visibility = Visibility.Collapsed;

                            }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch (Exception)
                {
                    // Other failures reach PreviewOther from the worker thread; it marshals its
                    // own work onto the dispatcher.
                    PreviewOther(previewsuccessfull, item);
                }
            });
        }
        
        /// <summary>
        /// Fallback for files that did not decode as images, run at background priority on the UI
        /// thread. Without a shell preview host it shows the big shell thumbnail, a help message or
        /// text. With one it shows text for metadata-text extensions and the shell preview for the
        /// rest.
        /// </summary>
        private void PreviewOther(bool previewsuccessfull, FileData item)
        {
            Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                #region #ACTIVEX#
                                this.PreviewLoadingText.Visibility = Visibility.Collapsed;
                                if (!previewsuccessfull) { FirstFileInCollection = null; }
                                try
                                {
                                    // This branch is taken when the host was never created, which
                                    // is in UWP or acrylic mode.
                                    if (SFP == null)
                                    {
                                        if (PreviewStack.Count == 0)
                                        {
                                            FirstFileInCollection = this.file.ExtractBigShellThumbnail();
                                            PreviewImageControls.Visibility = Visibility.Visible;
                                            this.tabControl.SelectedIndex = 0;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        // A shell thumbnail is enough; the messages and text
                                        // fallback run only when none was found.
                                        if (FirstFileInCollection != null) { return; }

                                        // No thumbnail for these types leaves the second tab
                                        // selected with a hint on how to enable thumbnails.
                                        if (item.FileType == "pdf")
                                        {
                                            ActiveXMessage2.Text = "For PDF file previews and thumbnails please install Acrobat or Acrobar Reader/DC and in Preferences check 'Enable PDF thumbnail previews in Windows Explorer'";
                                            this.tabControl.SelectedIndex = 1;
                                        }
                                        else if (item.FileType == "doc" || item.FileType == "docx" ||
                                            item.FileType == "xls" || item.FileType == "xlsx")
                                        {
                                            ActiveXMessage2.Text = "For Word and Excel file previews and thumbnails you need to save each file with 'Save Thumbnail' checked in Save Dialog";
                                            this.tabControl.SelectedIndex = 1;

                                        }
                                        else
                                        {
                                            this.OpenCurrentAsText();
                                        }
                                    }
                                    else
                                    {
                                        // A newer pending request makes this fallback stale.
                                        if (PreviewStack.Count != 0) return;

                                        // Extensions in MainWindow.MetaTextExtensions are shown as
                                        // text rather than through the shell preview.
                                        if (MainWindow.MetaTextExtensions.Contains(item.FileType) || SFP == null)
                                        {
                                            this.OpenCurrentAsText();
                                        }
                                        else
                                        {
                                            TryToOpenInSFP(item.FullPath);
                                        }                                        
                                    }
                                }
                                catch { }
                                #endregion
                            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Decodes the file as an image and, if no newer request is pending, shows it and the GPS
        /// button for jpg files with valid GPS data. A decode failure reports the message and does
        /// a partial clear.
        /// </summary>
        private void PreviewAsImageXX(FileData item)
        {
            if (item == null || String.IsNullOrWhiteSpace(item.FullPath)) { return; }

            BitmapImage my = new BitmapImage();
            ImageSource myimage;

            try
            {
                // OnLoad caching reads the whole stream during EndInit, so the image stays usable
                // after the stream closes; sharing ReadWrite lets the file open while another
                // process writes it.
                using (var fs = Alphaleonis.Win32.Filesystem.File.Open(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    my.BeginInit();
                    my.CacheOption = BitmapCacheOption.OnLoad;
                    my.StreamSource = fs;
                    my.EndInit();

                }
                myimage = my;
                // A frozen image can be handed from a worker thread to the UI thread.
                if (myimage.CanFreeze) myimage.Freeze();
                // Checked when the action is queued, not when it runs.
                if (PreviewStack.Count == 0)
                    Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                this.PreviewLoadingText.Visibility = Visibility.Collapsed;
                                try
                                {
                                    FirstFileInCollection = myimage;
                                }
                                catch
                                {
                                    try
                                    {
                                        PreviewImage.Dispatcher.BeginInvoke(new Action(() =>
                                        { }));
                                    }
                                    catch
                                    {
                                    }
                                }
                                PreviewImageControls.Visibility = Visibility.Visible;
                                this.tabControl.SelectedIndex = 0;

                                try
                                {
                                    if (Alphaleonis.Win32.Filesystem.Path.GetExtension(item.FullPath).ToLowerInvariant() == ".jpg")
                                    {
                                        if (item.HasMetadata == false) { item.GetMetadataImageNow(); }
                                        if (item.HasMetadata == true && item.MetadataImage.GPSInfo != null && item.MetadataImage.GPSInfo.IsValid == true)
                                        {
                                            GPSButton.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                                catch { }

                            }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {

                // Trailing line breaks are trimmed from the message before it is shown.
                MyEventAggregator.TwoMessages(false, "", ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));

                Clear(false);

                return;
            }
            return;

        }

        /// <summary>
        /// Decodes the file as an image and applies its orientation tag. A decode failure hands the
        /// file to PreviewOther, so any type the image decoder rejects ends in the shell preview or
        /// text path.
        /// </summary>
        private void PreviewAsImage2(bool previewsuccessfull, FileData item)
        {
            if (item == null || String.IsNullOrWhiteSpace(item.FullPath)) { return; }

            BitmapImage my = new BitmapImage();
            ImageSource myimage;
            string orientation = String.Empty;
            try
            {
                using (var fs = Alphaleonis.Win32.Filesystem.File.Open(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    my.BeginInit();
                    my.CacheOption = BitmapCacheOption.OnLoad;
                    my.StreamSource = fs;
                    my.EndInit();

                    try
                    {
                        // The first decode has read the stream to its end, so it must be rewound
                        // before a second decoder reads the metadata; any metadata error is
                        // swallowed and leaves orientation empty.
                        fs.Seek(0, SeekOrigin.Begin); //reset before reading Bitmapsource again
                        var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.None);

                        BitmapFrame frame = decoder.Frames[0];
                        BitmapMetadata metadata = (BitmapMetadata)frame.Metadata;
                        orientation = (string)UtilMetadata.GetMetadataText(metadata, "Orientation");
                    }
                    catch {  }
                }
                // An empty tag or value "1" uses the decoded image as is.
                if (string.IsNullOrEmpty(orientation) || orientation == "1")
                {
                   myimage = my;
                }
                else
                {
                    var rotated = new TransformedBitmap();
                    rotated.BeginInit();
                    rotated.Source = my;

                    // Tag 3 rotates by 180, 6 by 90 and 8 by 270 degrees; any other value leaves a
                    // zero rotation, so the image is wrapped but not turned.
                    var dd = new System.Windows.Media.RotateTransform(0);
                    if (orientation == "3") dd = new System.Windows.Media.RotateTransform(180); //180
                    else if (orientation == "6") dd = new System.Windows.Media.RotateTransform(90); //90
                    if (orientation == "8") dd = new System.Windows.Media.RotateTransform(270); //270 or -90   

                    rotated.Transform = dd;
                    myimage = rotated;
                    rotated.EndInit();
                }
                // Freezing also applies to the rotated bitmap, which is complete once EndInit has
                // run.
                if (myimage.CanFreeze) myimage.Freeze();
                // Only the pending-request check is made here; the path match was already checked
                // before this method was called.
                if (PreviewStack.Count == 0)
                    Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                this.PreviewLoadingText.Visibility = Visibility.Collapsed;
                                try
                                {
                                    FirstFileInCollection = myimage;
                                }
                                catch
                                {
                                    try
                                    {
                                        PreviewImage.Dispatcher.BeginInvoke(new Action(() =>
                                        { }));
                                    }
                                    catch
                                    {
                                    }
                                }
                                PreviewImageControls.Visibility = Visibility.Visible;
                                this.tabControl.SelectedIndex = 0;

                                try
                                {
                                    // The extension test is case-insensitive, and metadata is
                                    // loaded on demand before its GPS data is checked.
                                    if (Alphaleonis.Win32.Filesystem.Path.GetExtension(item.FullPath).ToLowerInvariant() == ".jpg")
                                    {
                                        if (item.HasMetadata == false) { item.GetMetadataImageNow(); }
                                        if (item.HasMetadata == true && item.MetadataImage.GPSInfo != null && item.MetadataImage.GPSInfo.IsValid == true)
                                        {
                                            GPSButton.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                                catch { }

                            }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {

                // Decode failure is the normal route for non-image files into the shell preview or
                // text fallback.
                PreviewOther(previewsuccessfull, item);
                return;
            }
            return;

        }

        /// <summary>
        /// Decodes and shows the image; the result depends on whether r holds "ok" when the method
        /// returns. Any decode error reports the message, does a partial clear and then runs
        /// PreviewOther.
        /// </summary>
        private Boolean PreviewAsImageOLD(Boolean previewsuccessfull, FileData item)
        {
            String r = String.Empty;
            if (item == null || String.IsNullOrWhiteSpace(item.FullPath)) { return false; }

            BitmapImage my = new BitmapImage();
            ImageSource myimage;

            try
            {
                using (var fs = Alphaleonis.Win32.Filesystem.File.Open(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    my.BeginInit();
                    my.CacheOption = BitmapCacheOption.OnLoad;
                    my.StreamSource = fs;
                    my.EndInit();

                }
                myimage = my;
                if (myimage.CanFreeze) myimage.Freeze();
                // The queued action repeats the staleness checks when it runs and calls
                // PreviewOther if setting the image throws.
                Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.PreviewLoadingText.Visibility = Visibility.Collapsed;
                            try
                            {
                                if (PreviewStack.Count != 0) return;
                                if (item.FullPath != ImageToShow) return;

                                FirstFileInCollection = myimage;
                                r = "ok";
                            }
                            catch (Exception ex)
                            {
                                PreviewOther(previewsuccessfull, item);

                                r = ex.Message;
                            }

                            if (r == "ok")
                            {
                                PreviewImageControls.Visibility = Visibility.Visible;
                                this.tabControl.SelectedIndex = 0;

                                try
                                {
                                    if (Alphaleonis.Win32.Filesystem.Path.GetExtension(item.FullPath).ToLowerInvariant() == ".jpg")
                                    {
                                        if (!item.HasMetadata) { item.GetMetadataImageNow(); }
                                        if (item.HasMetadata &&
                                            item.MetadataImage.GPSInfo != null &&
                                            item.MetadataImage.GPSInfo.IsValid)
                                        {
                                            GPSButton.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                                catch { }
                            }

                        }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {

                MyEventAggregator.TwoMessages(false, "", ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));

                Clear(false);

                r = ex.Message;
                PreviewOther(previewsuccessfull, item);
            }
            // Returns true only for the exact text "ok"; an error message or an empty r gives
            // false.
            if (r == "ok") { return true; } else { return false; }
        }
        /// <summary>
        /// Asks cShellThumb for a thumbnail at 1024 and freezes a non-null result so it can cross
        /// threads; a null result is returned as null.
        /// </summary>
        private ImageSource GetQuickPreview(string path)
        {
            var thumbs = new cShellThumb();
            ImageSource thumbnail = thumbs.GetThumbnail(path, 1024);
            if (thumbnail != null) thumbnail.Freeze();
            return thumbnail;
        }
        #region Open As Text
        /// <summary>
        /// Shows the path in the shell preview tab. When that path is already loaded the host is
        /// made visible at once; otherwise setting Path loads it, and SFP_LoadPreview makes the
        /// host visible later.
        /// </summary>
        private void TryToOpenInSFP(string mypath)
        {
            if (SFP == null) return;

            tabControl.SelectedIndex = 1;
            this.PreviewLoadingText.Visibility = Visibility.Visible;
            try
            {

                // The path comparison ignores case; a null mypath throws here and is swallowed by
                // the catch below.
                if (mypath.Equals(SFP.Path ,StringComparison.CurrentCultureIgnoreCase)) 
                { FormsHost.Visibility = Visibility.Visible;
                    this.PreviewLoadingText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(mypath)) 
                    SFP.Path = mypath;
                }
        
            }
            catch (Exception)
            {
            }
            // The loading text is hidden on every exit, even while the shell preview is still
            // loading.
            this.PreviewLoadingText.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Raised by the shell preview once content is loaded; makes its host visible, which Clear
        /// hides.
        /// </summary>
        private void SFP_LoadPreview(object sender, Jam.Shell.LoadPreviewEventArgs e)
        {

            this.FormsHost.Visibility = Visibility.Visible;
            this.PreviewLoadingText.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Shows up to the first 10000 characters of the current file in the text tab. Files whose
        /// FileSize exceeds 100 get only a message, and any read failure replaces the text with a
        /// failure message.
        /// </summary>
        private async Task OpenAsText()
        {
            tabControl.SelectedIndex = 2;
            if (this.file == null) { return; }
            // The size test returns before the file is opened.
            if (file.FileSize > 100)
            {
                TextPreview.Text = (string)Application.Current.FindResource("TXT_FileTooBig");
                return;
            }
            TextPreview.Text = (string)Application.Current.FindResource("TXT_LoadAsText");
            try
            {

                using (var reader = new System.IO.StreamReader(this.file.FullPath))
                {
                    // ReadBlockAsync fills the buffer unless the end of the file comes first, so
                    // the count is below 10000 only for shorter files.
                    var textBuffer = new char[10000];
                    Task<int> _ReadAsync = reader.ReadBlockAsync(textBuffer, 0, textBuffer.Length);

                    int cBytesRead;

                    cBytesRead = await _ReadAsync;
                    var newstring = new string(textBuffer.Take(cBytesRead).ToArray());

                    // A count of exactly 10000 is taken to mean the file was cut, so a file of
                    // exactly that length also gets the trimmed note.
                    if (newstring.Length == 10000) newstring += System.Environment.NewLine + System.Environment.NewLine
                            + String.Format((string)Application.Current.FindResource("TXT_PreviewTrimmed"), 10);
                    TextPreview.Text = newstring;
                }
            }
            catch (Exception)
            {
                TextPreview.Text = (string)Application.Current.FindResource("TXT_LoadAsTextFailed");
            }
        }
        #endregion
        #region #handlers

        private void optPreviewFit_Click(object sender, RoutedEventArgs e)
        {
            PreviewImage.Stretch = Stretch.Uniform;
        }

        private void optPreviewFill_Click(object sender, RoutedEventArgs e)
        {
            PreviewImage.Stretch = Stretch.UniformToFill;
        }

        private void optPreview1to1_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The one-to-one view also resets the zoom scale to 1 and turns stretching off.
        /// </summary>
        private void optPreview1to1_Checked(object sender, RoutedEventArgs e)
        {
            scaleTransform.ScaleX = 1;
            scaleTransform.ScaleY = 1;
            PreviewImage.Stretch = Stretch.None;
        }
        #endregion
        #region Gifs
        /// <summary>
        /// Manual mode means playback runs only through explicit Play and Pause calls, and Close on
        /// unload releases the media when the element leaves the tree.
        /// </summary>
        private void MediaElementCreate()
        {
            
            try
            {
                ME.LoadedBehavior = MediaState.Manual;
                ME.UnloadedBehavior = MediaState.Close;
            }
            catch
            { }
        }

        /// <summary>
        /// Loads any media type, not only gifs, and starts playback; errors from an invalid path
        /// are reported to the user instead of thrown.
        /// </summary>
        private void TryOpenAsGIF(String LongFileName)
        {

            try
            {
                // The URI is built by plain concatenation, so the path is passed through as it
                // stands.
                Uri filePath = new Uri("file://" + LongFileName);
                ME.Source = filePath;
                ME.Play();
            }
            catch (Exception ex)
            {
                MyEventAggregator.TwoMessages(false, "", ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));
            }
        }

        #endregion Gifs
        private void BTNPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ME.Play();
            }
            catch
            {
            }
        }

        private void BTNPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ME.Pause();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Playback starts again once the media opens, and the image controls are shown.
        /// </summary>
        private void ME_MediaOpened(object sender, RoutedEventArgs e)
        {            
            PreviewImageControls.Visibility = Visibility.Visible;  
            ME.Play();
        }

        /// <summary>
        /// Only gifs loop, restarting from one second in; other media stop at their end.
        /// </summary>
        private void ME_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (this.file == null) { return; }
            if (this.file.FileType == "gif")
            {
                ME.Position = new TimeSpan(0, 0, 1);
                ME.Play();
            }
        }

        #region Open As Text
        private void OpenAsTextBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenCurrentAsText();
        }

        /// <summary>
        /// The shell preview path is emptied before the text load starts; OpenAsText is not
        /// awaited, so this returns while the read is still running.
        /// </summary>
        private void OpenCurrentAsText()
        {
            if (SFP != null) SFP.Path = "";
            OpenAsText();
        }
        #endregion

        /// <summary>
        /// Opens the image's GPS position in the default browser. Any failure reading the
        /// coordinates shows a message box and stops; a browser that fails to launch is reported
        /// through the event aggregator.
        /// </summary>
        private void GPSButton_Click(object sender, RoutedEventArgs e)
        {
            double lat;
            double lon;
            String latref;
            String lonref;

            // Reading MetadataImage throws if the file has no metadata loaded; the catch turns
            // that into the message box.
            try
            {
                lat = ConvertDegreeAngleToDouble(file.MetadataImage.GPSInfo.Latitude);
                lon = ConvertDegreeAngleToDouble(file.MetadataImage.GPSInfo.Longitude);
                latref = file.MetadataImage.GPSInfo.LatNS;
                lonref = file.MetadataImage.GPSInfo.LongEW;
            }
            catch
            {
                MessageBox.Show("Invalid GPS data. Please send the image file to the support@vendor.example for analysis, if possible");
                return;
            }
            
            

            try
            {


                // The current culture may write a comma as decimal separator. With a value of 48.5
                // under such a culture, "48,5" becomes "48.5", and latref "S" makes it "-48.5".
                string strlat = lat.ToString().Replace(",", ".");
                if (latref == "S") strlat = "-" + strlat;
                string strlon = lon.ToString().Replace(",", ".");
                if (lonref == "W") strlon = "-" + strlon;


                // The two map links use different formats: one takes unsigned invariant numbers
                // followed by hemisphere letters, the other takes signed numbers joined by a tilde
                // and the file name as a label.
                if (Melratra.Properties.Settings.Default.UseGoogleMaps)
                {
                    System.Diagnostics.Process.Start("http://www.google.com/maps/place/" + lat.ToString(CultureInfo.InvariantCulture) + latref + "," + lon.ToString(CultureInfo.InvariantCulture) + lonref + "/data=!3m1!1e3");
                }
                else
                {
                    System.Diagnostics.Process.Start("http://bing.com/maps/default.aspx?cp=" + strlat + "~" + strlon + "&style=o&lvl=15&sp=point." + strlat + "_" + strlon + "_" + Uri.EscapeDataString(this.file.FileName.Replace("_", " ")));
                }
                return;
            }
            catch
            {
                MyEventAggregator.TwoMessages(false, "", "Default web browser could not be launched");
            }
        }

        /// <summary>
        /// Splits "degrees;minutes;seconds" and sums them: "12;30;36" gives 12 + 30/60 + 36/3600 =
        /// 12.51.
        /// </summary>
        public double ConvertDegreeAngleToDouble(String coordinates)
        {
            double degrees = 0, minutes = 0, seconds = 0;
            String[] values = coordinates.Split(new char[] { ';' });
            if (values == null) { return 0; }

            // Degrees and minutes are parsed with the current culture and seconds with the
            // invariant one; a part that fails to parse counts as 0.
            double.TryParse(values[0], out degrees);
            double.TryParse(values[1], out minutes);
            // Fewer than three parts makes the index throw, which GPSButton_Click catches as
            // invalid GPS data.
            double.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out seconds);
            return (double)degrees + (double)minutes / 60 + (double)seconds / 3600;
        }

        /// <summary>
        /// Reopens the current file in the shell preview tab and empties the last-loaded path, so a
        /// later loadImage is not skipped as a repeat.
        /// </summary>
        private void TabActiveX_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.file == null) { return; }

            PreviewImageLastLoaded = String.Empty;
            var oldFileData = file;

            TryToOpenInSFP(oldFileData.FullPath);
        }

        /// <summary>
        /// Shows the current file as text and empties the last-loaded path for the same reason.
        /// </summary>
        private void TabText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PreviewImageLastLoaded = String.Empty;
            OpenCurrentAsText();        
        }

        /// <summary>
        /// Forces the image preview to run again for the current file.
        /// </summary>
        private void ImagePreviewBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PreviewImageLastLoaded = String.Empty;
            loadImage();
        }

        /// <summary>
        /// Fills the text tab with folder times, paths, attributes and owner, then appends the
        /// shell info tip from a background task. It uses the same stack protocol as loadImage, so
        /// a newer file or folder request drops the info tip.
        /// </summary>
        public void PreviewFolder(FolderData folder)
        {            
            // The push marks any earlier pending preview as stale, even if an exception below
            // stops the worker from starting.
            lock (PreviewStackLock) PreviewStack.Push(folder.FullPath);
            tabControl.SelectedIndex = 2;
            TextPreview.Text = String.Empty;

            String newText = String.Empty;

            txtFilePath.Text = folder.FolderName;

                try
                {
                    String imgcur = null;

                    // Times, paths and flags come from the entry info and need no extra I/O per
                    // flag.
                    var entryInfo = folder.FSI.EntryInfo;
                    newText = newText + System.Environment.NewLine + String.Format("Created:  {0}", entryInfo.CreationTime);
                    newText = newText + System.Environment.NewLine + String.Format("Modified: {0}", entryInfo.LastWriteTime);
                    newText = newText + System.Environment.NewLine + String.Format("Accessed: {0}", entryInfo.LastAccessTime);
                    newText += System.Environment.NewLine;
                    newText = newText + System.Environment.NewLine + String.Format("Full Path: {0}", folder.FullPath);
                    newText = newText + System.Environment.NewLine + String.Format("Long Full Path: {0}", entryInfo.LongFullPath);
                    newText += System.Environment.NewLine;

                    var attributes = folder.FSI.Attributes;
                    bool isReadOnly = (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                    bool isArchive = (attributes & FileAttributes.Archive) == FileAttributes.Archive;
                    bool isSystem = (attributes & FileAttributes.System) == FileAttributes.System;

                    if (isSystem) newText = newText + System.Environment.NewLine + "System Folder";
                    if (isArchive) newText = newText + System.Environment.NewLine + "Archive";
                    if (isReadOnly) newText = newText + System.Environment.NewLine + "Read Only";
                    if (entryInfo.IsCompressed) newText = newText + System.Environment.NewLine + "Compressed";
                    if (entryInfo.IsEncrypted) newText = newText + System.Environment.NewLine + "Encrypted";
                    if (entryInfo.IsOffline) newText = newText + System.Environment.NewLine + "Offline";
                    if (entryInfo.IsSymbolicLink) newText = newText + System.Environment.NewLine + "Symbolic Link";
                    if (entryInfo.IsReparsePoint)
                    {
                        newText = newText + System.Environment.NewLine + "Reparse Point";
                        newText = newText + System.Environment.NewLine + String.Format("Reparse Point Tag: {0}", entryInfo.ReparsePointTag);
                    }
                    if (entryInfo.IsMountPoint) newText = newText + System.Environment.NewLine + "Mount Point";
                    if (entryInfo.IsHidden) newText = newText + System.Environment.NewLine + "Hidden";

                    // The owner is read as a SID and then translated to an account name; if
                    // translation throws, the bare catch keeps the text built up to the SID.
                    FileSecurity security = Alphaleonis.Win32.Filesystem.File.GetAccessControl(folder.FullPath);
                    IdentityReference sid = security.GetOwner(typeof(SecurityIdentifier));
                    newText = newText + System.Environment.NewLine + "SID: " + sid;
                    IdentityReference owner = sid.Translate(typeof(NTAccount));
                    newText = newText + System.Environment.NewLine + "Owner: " + owner + System.Environment.NewLine;

                    // The text is kept without the progress line so the worker can append the info
                    // tip to it.
                    String folderText = newText;
                    newText = newText + System.Environment.NewLine + "Getting Folder details...";
                    TextPreview.Text = newText;

                    // The worker pops the newest path and empties the stack; if another request
                    // already took it, this task returns without fetching the info tip.
                    System.Threading.Tasks.Task t = FactoryPreview.factory.StartNew(() =>
                    {
                        bool success;
                        lock (PreviewStackLock)
                        {
                            success = PreviewStack.TryPop(out imgcur);
                            PreviewStack.Clear();
                        }
                        if (success == false) { return; }
                        try
                        {
                            String infoTip = String.Empty;
                            using (var filetemp = new Jam.Shell.ShellBrowser(folder.FullPath))
                            {
                                infoTip = filetemp.GetInfoTip(); 
                            }
                            Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                // The info tip is applied only if no newer request is pending and
                                // the popped path is still this folder.
                                if (PreviewStack.Count != 0) return;
                                if (folder.FullPath != imgcur) return;
                                folderText = folderText + System.Environment.NewLine + infoTip + System.Environment.NewLine; 

                                TextPreview.Text = folderText;
                            }), System.Windows.Threading.DispatcherPriority.Background);

                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                catch (UnauthorizedAccessException ex)
                {
                    // An access failure appends its message to whatever details were gathered
                    // before it.
                    newText = newText + System.Environment.NewLine + System.Environment.NewLine + ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' });
                }
                catch
                { }
            // Runs on every path: on success it shows the progress line until the worker replaces
            // it, and on failure it shows the partial details.
            TextPreview.Text = newText;

        }
    }
}
