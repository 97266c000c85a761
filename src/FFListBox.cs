/*
 * A WPF ListBox that sets up item virtualization in its constructor and tracks whether its content
 * is scrolled away from the top. Each scroll change raised inside it updates the IsScrolled
 * dependency property, which styles or bindings can watch. The static constructor registers all
 * four dependency properties before any instance exists. Scrolling by pixel or by item follows the
 * PixelScrolling user setting, which is read once for each new instance.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Melratra.Properties;

namespace Melratra
{
    class FFListBox : ListBox
    {
        /// <summary>
        /// Registered with a default of false; it is true whenever the vertical offset is not zero.
        /// </summary>
        public static readonly DependencyProperty IsScrolledProperty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FFListBox()
        {
            // Handling the routed ScrollChanged event on the list box itself catches it as it
            // bubbles up from the ScrollViewer inside the template.
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(this_ScrollChanged));
            
            SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
            if (Settings.Default.PixelScrolling)
                SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
            else
            SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Item);
            // A cache length of zero, counted in items, makes the panel realize only the
            // containers in the viewport, with none before or after it.
            SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Item);
            SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(0));
            SetValue(MarginProperty, new Thickness(0));
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void this_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The handler is attached to this instance, so sender is this list box and the cast
            // succeeds.
            FFListBox lb = (FFListBox)sender;

            // Any offset other than zero, even a fraction of a pixel, counts as scrolled; only the
            // very top sets it back to false.
            if (e.VerticalOffset == 0)
                lb.IsScrolled = false;
            else
                lb.IsScrolled = true;
        }

        public bool IsScrolled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (bool)GetValue(IsScrolledProperty); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(IsScrolledProperty, value); }
        }

        public static readonly DependencyProperty DropCatcherWidthProperty;


        public double DropCatcherWidth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (double)GetValue(DropCatcherWidthProperty); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(DropCatcherWidthProperty, value); }
        }


        public static readonly DependencyProperty DropCatcherAlignmentProperty;


        public HorizontalAlignment DropCatcherAlignment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (HorizontalAlignment)GetValue(DropCatcherAlignmentProperty); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(DropCatcherAlignmentProperty, value); }
        }

        public static readonly DependencyProperty CornerVisibilityProperty;


        public Visibility CornerVisibility
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (Visibility)GetValue(CornerVisibilityProperty); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(CornerVisibilityProperty, value); }
        }

        /// <summary>
        /// Runs before the type is first used, so every property field is registered before any
        /// instance reads or writes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static FFListBox()
        {
            IsScrolledProperty = DependencyProperty.Register("IsScrolled", typeof(bool), typeof(FFListBox), new FrameworkPropertyMetadata(false));

            DropCatcherWidthProperty = DependencyProperty.Register("DropCatcherWidth", typeof(double), typeof(FFListBox), new FrameworkPropertyMetadata(0d));

            DropCatcherAlignmentProperty = DependencyProperty.Register("DropCatcherAlignment", typeof(HorizontalAlignment), typeof(FFListBox),
                                  new PropertyMetadata(HorizontalAlignment.Right));

            CornerVisibilityProperty = DependencyProperty.Register("CornerVisibility", typeof(Visibility), typeof(FFListBox), new UIPropertyMetadata(Visibility.Collapsed));
        }
    }
}
