/*
 * Provides WPF binding data for a drive list and two adorners that highlight parts of a window.
 * DriveData wraps a DriveInfo and mostly reads it live, formatting sizes in GiB and used space as
 * a percentage. Its icons load lazily on a task queued to the FactorySTA.MyStaIcon scheduler,
 * which assigns the result back through the property setters to raise change notifications.
 * AdornerItem outlines each slot control in DeepSkyBlue and fades out over one second when loaded.
 * AdornerPopup paints the BrushOverlay resource across the window area, and both adorners subtract
 * the slot areas from their layout clip so those areas stay uncovered.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Bindable view of one drive; apart from the icons nothing is cached, so each getter queries
    /// di again on every read. The parameterless constructor leaves di null, so the drive getters
    /// throw NullReferenceException until DI is assigned.
    /// </summary>
    public class DriveData : INotifyPropertyChanged
    {
        private DriveInfo di;
        private DriveInfo drive;
        private ImageSource icon;
        private ImageSource iconBig;
        /// <summary>
        /// Holds the combined PropertyChanged handlers, maintained by the custom add and remove
        /// accessors below.
        /// </summary>
        private PropertyChangedEventHandler ps;
        private string pt;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DriveData()
        {
            icon = null;
            iconBig = null;
        }

        /// <summary>
        /// Icons start null so the first read of Icon or IconBig starts an extraction.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DriveData(DriveInfo _di)
        {
            icon = null;
            iconBig = null;
            di = _di;
        }

        public string PercentFree
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return pt; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { pt = value; }
        }

        public DriveInfo DI
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return di; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { di = value; }
        }

        /// <summary>
        /// In this and the following drive properties the setter discards the value and only raises
        /// PropertyChanged, so assigning anything makes bindings re-read the live getter.
        /// </summary>
        public string DriveType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return di.DriveType.ToString(); }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DriveType"); }
        }

        public string DriveLetter
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return di.Name; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DriveLetter"); }
        }

        public string DriveName
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return di.VolumeLabel; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DriveName"); }
        }

        public string DrivePath
        {
            // With no root directory the path is empty, and that empty path is also what
            // ExtractFolderIcon passes to GetFolderIcon.
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { if (di.RootDirectory == null) return String.Empty; else return di.RootDirectory.ToString(); }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DrivePath"); }
        }

        public string DriveSize
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Dividing by 2^30 gives GiB; for example 500107862016 bytes is about 465.76,
                // which "#" rounds to "466", while 268435456 bytes gives 0.25 and keeps up to
                // three decimals as "0.25".
                double size = (double)di.TotalSize / 1073741824;
                if (size < 1) return size.ToString("0.###");
                else return size.ToString("#");
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DriveSize"); }
        }

        public string DriveFree
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Values above 1 GiB become whole numbers, zero returns "0" explicitly, and
                // anything from just above 0 up to exactly 1 uses "0.###", so exactly 1 GiB prints
                // "1".
                double size = (double)di.TotalFreeSpace / 1073741824;
                if (size > 1) return size.ToString("#");
                else if (size == 0) return "0";
                else return size.ToString("0.###");
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("DriveFree"); }
        }

        public string FileSystemName
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return di.DriveFormat; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("FileSystemName"); }
        }

        public string PercentTakenString
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Used space is total minus free as a share of total; for example total 1000 and
                // free 250 gives 75, shown as "75%". A zero total makes 0/0 NaN, which the range
                // test does not catch because NaN fails every comparison, so the separate IsNaN
                // check returns "".
                double size = (double)(di.TotalSize - di.TotalFreeSpace) / (double)di.TotalSize * 100;
                if (size > 100 || size < 0) return "";
                else if (Double.IsNaN(size)) return "";
                else return size.ToString("0") + "%";
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("PercentTakenString"); }
        }

        public double PercentTaken
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Same computation as PercentTakenString, but out-of-range or NaN results become 0
                // so numeric bindings always receive a value between 0 and 100.
                double size = (double)(di.TotalSize - di.TotalFreeSpace) / (double)di.TotalSize * 100;
                if (size > 100 || size < 0) return 0;
                else if (Double.IsNaN(size)) return 0;
                else return size;
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("PercentTaken"); }
        }

        public Visibility EjectVisibility
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Only drives reported as Removable show the eject control.
                if (di.DriveType == System.IO.DriveType.Removable) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { OnPropertyChanged("EjectVisibility"); }
        }

        public ImageSource Icon
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // The first read returns MainWindow.FolderIconDefault at once and starts
                // extraction; because the default makes icon non-null, later reads do not start
                // another extraction unless the default itself is null.
                if (icon == null)
                {
                    icon = MainWindow.FolderIconDefault;
                    ExtractFolderIcon(false);
                }

                return icon;
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set
            {
                // Comparing references avoids a notification when the same image is assigned
                // again.
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// The getter does not wait; the extracted image arrives later through the Icon or IconBig
        /// setter, which raises the change on the thread that runs the task.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void ExtractFolderIcon(bool big)
        {
            try
            {
                // The catch only covers queuing the task; an exception thrown inside the lambda
                // stays on the returned Task, which is not observed here.
                Task.Factory.StartNew(() =>
                {
                    cIcon2 ic = new cIcon2();
                    // Both sizes make the same call; the big flag only chooses which property
                    // receives the image.
                    var im = ic.GetFolderIcon(DrivePath, true);
                    // A null result leaves the current image, default or null, in place.
                    if (im != null)
                    {
                        if (big) IconBig = im;
                        else Icon = im;
                    }
                }, System.Threading.CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaIcon);
            }
            catch { }
        }

        public ImageSource IconBig
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {

                // Unlike Icon there is no placeholder, so this returns null until extraction
                // finishes, and each read while it is still null queues another extraction.
                if (iconBig == null)
                {
                    ExtractFolderIcon(true);
                }

                return iconBig;
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set
            {
                if (iconBig != value)
                {
                    iconBig = value;
                    OnPropertyChanged("IconBig");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: build the combined delegate from a snapshot and install it
                // only if ps still holds that snapshot, otherwise retry with the value
                // CompareExchange returned.
                PropertyChangedEventHandler current = ps;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref ps, combined, original);
                } while (current != original);
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            remove
            {
                // Same retry loop as add; removing a handler that is not subscribed yields the
                // unchanged delegate, so the exchange succeeds without effect.
                PropertyChangedEventHandler current = ps;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref ps, reduced, original);
                } while (current != original);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(string propertyName)
        {
            // Handlers run synchronously on the calling thread, which for icon updates is the
            // scheduler's thread rather than the one that read the property.
            if (ps != null) ps(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Not hit-testable, so input passes through to the elements below while the outlines are
    /// shown.
    /// </summary>
    public class AdornerItem : Adorner
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public AdornerItem(UIElement adornedElement, IEnumerable<UIElement> slotControls) : base(adornedElement)
        {
            this.SlotControls = slotControls;
            this.IsHitTestVisible = false;
            // Both handlers are removed on Unloaded, so if this same instance is added again the
            // fade does not replay.
            this.Loaded += new RoutedEventHandler(AnimAdorner_Loaded);
            this.Unloaded += new RoutedEventHandler(AnimAdorner_Unloaded);
        }

        public IEnumerable<UIElement> SlotControls
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void AnimAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AnimAdorner_Loaded);
            this.Unloaded -= new RoutedEventHandler(AnimAdorner_Unloaded);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        {
            var mySolidColorBrush = new SolidColorBrush();
            mySolidColorBrush.Color = Colors.DeepSkyBlue;
            // The adorned element and every slot control must be FrameworkElement, or the cast and
            // the foreach conversion throw InvalidCastException.
            var adornedElement = (FrameworkElement)this.AdornedElement;
            var pen = new Pen(mySolidColorBrush, 5);

            foreach (FrameworkElement slotControl in this.SlotControls)
            {
                // Both corners are mapped into the adorned element's coordinates; for example a
                // 100x30 slot at (10,20) gives Rect(10,20,100,30).
                var relativePoint1 = slotControl.TranslatePoint(new Point(), adornedElement);
                var relativePoint2 = slotControl.TranslatePoint(new Point(slotControl.ActualWidth, slotControl.ActualHeight), adornedElement);
                // The 5-unit pen is centered on the slot edge, and GetLayoutClip cuts away the
                // inner half, so about 2.5 units of outline stay visible outside each slot.
                drawingContext.DrawRectangle(null, pen, new Rect(relativePoint1, relativePoint2 - relativePoint1));
            }

            base.OnRender(drawingContext);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void AnimAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            // The storyboard targets this adorner's Opacity and by default holds the final value,
            // so after one second the adorner stays in the layer fully transparent.
            var animation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(1))
            };

            Storyboard story = new Storyboard();
            story.Children.Add(animation);

            Storyboard.SetTarget(story, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));

            story.Begin(this);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            var location = new Point();
            var adornedControl = (FrameworkElement)this.AdornedElement;

            // The clip starts as the adorned element's bounds and each slot rectangle is
            // subtracted with Exclude, leaving holes where the slots are.
            Geometry clip = new RectangleGeometry(new Rect(0, 0, adornedControl.ActualWidth, adornedControl.ActualHeight));
            foreach (FrameworkElement slotControl in this.SlotControls)
            {
                var relativePoint1 = slotControl.TranslatePoint(location, adornedControl);
                var relativePoint2 = slotControl.TranslatePoint(new Point(slotControl.ActualWidth, slotControl.ActualHeight), adornedControl);

                var rectGeo = new RectangleGeometry(new Rect(relativePoint1, relativePoint2 - relativePoint1));
                clip = Geometry.Combine(clip, rectGeo, GeometryCombineMode.Exclude, null);

            }

            var gg = new GeometryGroup();
            gg.Children.Add(new RectangleGeometry(WindowRect()));
            gg.Children.Add(new RectangleGeometry(new Rect(layoutSlotSize)));
            return clip;
        }

        /// <summary>
        /// Returns the window's area in the adorned element's coordinates; an element at (50,80) in
        /// an 800x600 window gives Rect(-50,-80,800,600). It throws ArgumentException when there is
        /// no element, no window, or no invertible transform.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private Rect WindowRect()
        {
            if (AdornedElement == null)
                throw new ArgumentException("cannot adorn a null control");

            var window = Window.GetWindow(this);
            if (window == null ) throw new ArgumentException("can't get main window");

            var transform = this.AdornedElement.TransformToAncestor(window);
            if (transform == null || transform.Inverse == null) throw new ArgumentException("no transform to window");

            var topLeft = transform.Inverse.Transform(new Point(0, 0));
            var bottomRight = topLeft;
            bottomRight.Offset(window.ActualWidth, window.ActualHeight);
            return new Rect(topLeft, bottomRight);

        }



    }

    /// <summary>
    /// Dims the window with the BrushOverlay resource while leaving holes over the slot controls
    /// and over any extra rectangles supplied.
    /// </summary>
    public class AdornerPopup : Adorner
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public AdornerPopup(UIElement adornedElement, IEnumerable<UIElement> slotControls, IEnumerable<Rect> slotControlsByRect = null) : base(adornedElement)
        {
            SlotControls = slotControls;
            SlotControlsByRect = slotControlsByRect;
        }

        public IEnumerable<UIElement> SlotControls
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            private set;
        }

        public IEnumerable<Rect> SlotControlsByRect
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        {
            // FindResource throws if BrushOverlay cannot be found from this adorner up through the
            // application resources.
            var frontColor = (Brush)this.FindResource("BrushOverlay");

            // The rectangle spans the whole window, but the geometry from GetLayoutClip limits the
            // visible part to the adorned element's bounds minus the holes.
            drawingContext.DrawRectangle(frontColor, null, WindowRect());

            drawingContext.DrawRectangle(frontColor, null, WindowRect());

            base.OnRender(drawingContext);

        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            var location = new Point();
            var adornedControl = (FrameworkElement)this.AdornedElement;

            Geometry clip = new RectangleGeometry(new Rect(0, 0, adornedControl.ActualWidth, adornedControl.ActualHeight));
            
            // SlotControls must not be null, since this loop runs unconditionally, whereas
            // SlotControlsByRect is optional.
            foreach (FrameworkElement slotControl in this.SlotControls)
            {
                var relativePoint1 = slotControl.TranslatePoint(location, adornedControl);
                var relativePoint2 = slotControl.TranslatePoint(new Point(slotControl.ActualWidth, slotControl.ActualHeight), adornedControl);

                var rectGeo = new RectangleGeometry(new Rect(relativePoint1, relativePoint2 - relativePoint1));
                clip = Geometry.Combine(clip, rectGeo, GeometryCombineMode.Exclude, null);

            }

            // These rectangles are used as given, with no translation, so they must already be in
            // the adorned element's coordinates.
            if (this.SlotControlsByRect != null)
            {
                foreach (var item in this.SlotControlsByRect)
                {
                    var rectGeo = new RectangleGeometry(item);
                    clip = Geometry.Combine(clip, rectGeo, GeometryCombineMode.Exclude, null);

                }
            }


            var gg = new GeometryGroup();
            gg.Children.Add(new RectangleGeometry(WindowRect()));
            gg.Children.Add(new RectangleGeometry(new Rect(layoutSlotSize)));
            return clip;
        }

        /// <summary>
        /// Same mapping as AdornerItem.WindowRect: the inverse of the element-to-window transform
        /// turns the window origin into local coordinates, then the window's actual size is added.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private Rect WindowRect()
        {
            if (AdornedElement == null)
                throw new ArgumentException("cannot adorn a null control");

            var window = Window.GetWindow(this);
            if (window == null) throw new ArgumentException("can't get main window");

            var transform = this.AdornedElement.TransformToAncestor(window);
            if (transform == null || transform.Inverse == null) throw new ArgumentException("no transform to window");

            var topLeft = transform.Inverse.Transform(new Point(0, 0));
            var bottomRight = topLeft;
            bottomRight.Offset(window.ActualWidth, window.ActualHeight);
            return new Rect(topLeft, bottomRight);

        }
    }
}
