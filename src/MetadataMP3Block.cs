/*
 * Draws an audio file's tags as secondary-coloured text directly in OnRender, with no child
 * elements. The constructor binds the MetadataMP3 dependency property one-way and asynchronously
 * to the same-named property of the inherited DataContext. The property is registered with
 * AffectsRender, so each new value causes a redraw. Application settings set the font size, the
 * top margin and whether a second row is shown, so both the height fixed in the constructor and
 * the rows drawn in OnRender depend on MetaMP3Row2.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melratra {
    class MetadataMP3Block : FrameworkElement {

        /// <summary>
        /// Holds the bound cMetadataMP3; while it is null, OnRender draws nothing.
        /// </summary>
        public static readonly DependencyProperty MetadataMP3Property;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MetadataMP3Block() {
            MetadataMP3Property = DependencyProperty.Register(
            "MetadataMP3",
            typeof(cMetadataMP3),
            typeof(UIElement),
            new FrameworkPropertyMetadata(default(cMetadataMP3),
            FrameworkPropertyMetadataOptions.AffectsRender, OnMyDataChanged));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataMP3Block() {
            MinHeight = 0;
            MinWidth = 0;

            Binding myBinding = new Binding("MetadataMP3");
            myBinding.Mode = BindingMode.OneWay;
            // IsAsync lets the source property be read off the UI thread, so MetadataMP3 can stay
            // null for a while and OnRender returns early until the value arrives.
            myBinding.IsAsync = true;

            // Row height is the font size scaled by 10/7.5: font size 12 gives 16, and with the
            // second row enabled the element is 32 tall. OnRender computes the same value as the y
            // offset of the second row.
            double fHeight = Melratra.Properties.Settings.Default.ItemFontSize * 10 / 7.5;
            if (Melratra.Properties.Settings.Default.MetaMP3Row2) Height = fHeight * 2; else Height = fHeight;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataMP3Property, myBinding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext) {

            base.OnRender(drawingContext);

            if (MetadataMP3 == null) return;

            // The top margin comes from the ItemHeight setting and places this block below the
            // item's main row.
            Margin = new Thickness(0, Melratra.Properties.Settings.Default.ItemHeight, 0, 0);

            double x = 0;

            Brush secondary = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            secondary.Freeze();

            double fontSize = Melratra.Properties.Settings.Default.ItemFontSize;

            FormattedText formatted_artist = new FormattedText(MetadataMP3.Artist + "", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            drawingContext.DrawText(formatted_artist, new Point(x, 0));

            x = x + formatted_artist.Width + 10;
            double actualWidth = ActualWidth;
            FormattedText formatted_length = new FormattedText(MetadataMP3.Length, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            // Length is right-aligned: its left edge is the current width, minus the text's own
            // width, minus a 4-unit gap.
            drawingContext.DrawText(formatted_length, new Point(actualWidth - formatted_length.Width - 4, 0));

            // Only the artist and length row is drawn unless the second-row setting is on.
            if (!Melratra.Properties.Settings.Default.MetaMP3Row2) return;

            double fHeight = Melratra.Properties.Settings.Default.ItemFontSize * 10 / 7.5;

            x = 0;
            FormattedText formatted_album = new FormattedText(MetadataMP3.Album, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            drawingContext.DrawText(formatted_album, new Point(x, fHeight));
            FormattedText formatted_year = new FormattedText(MetadataMP3.Year, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            // Year sits on the second row, 50 units to the left of where the length text starts on
            // the first row.
            drawingContext.DrawText(formatted_year, new Point(actualWidth - formatted_length.Width - 4 - 50, fHeight));
        }

        public cMetadataMP3 MetadataMP3 {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (cMetadataMP3)GetValue(MetadataMP3Property); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(MetadataMP3Property, value); }
        }

        /// <summary>
        /// Empty callback; redraws come from the AffectsRender option, not from here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
        }
    }
}
