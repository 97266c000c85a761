/*
 * Draws one row of video details as text in OnRender. The row holds the resolution followed by "
 * @" and the frame rate, then the FourCC code and the bitrate at offsets that scale with the font
 * size, and the length right-aligned. The constructor binds the MetadataVideo dependency property
 * one-way and asynchronously to the inherited DataContext. Its AffectsRender registration makes
 * each new value trigger a redraw. Height is a single row, fixed from the font-size setting.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melratra {
    class MetadataVideoBlock : FrameworkElement {

        public static readonly DependencyProperty MetadataVideoProperty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MetadataVideoBlock() {
            MetadataVideoProperty = DependencyProperty.Register(
            "MetadataVideo",
            typeof(cMetadataVideo),
            typeof(UIElement),
            new FrameworkPropertyMetadata(default(cMetadataVideo),
            FrameworkPropertyMetadataOptions.AffectsRender, OnMyDataChanged));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataVideoBlock() {

            MinHeight = 0;
            MinWidth = 0;

            Binding myBinding = new Binding("MetadataVideo");
            myBinding.Mode = BindingMode.OneWay;
            myBinding.IsAsync = true;
            
            // A single row is the font size times 10/7.5; for example, 12 gives 16.
            double fHeight = Melratra.Properties.Settings.Default.ItemFontSize * 10 / 7.5;
            Height = fHeight;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataVideoProperty, myBinding);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext) {

            base.OnRender(drawingContext);

            // The async binding can leave the value null at first; nothing is drawn until it
            // arrives.
            if (MetadataVideo == null) return;

            Margin = new Thickness(0, Melratra.Properties.Settings.Default.ItemHeight, 0, 0);

            double x = 0;
            double actualWidth = ActualWidth;

            Brush secondary = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            secondary.Freeze();

            double fontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            // Column scale: font size 10 gives 1, so the FourCC starts at 100 and the bitrate at
            // 150; font size 12 gives 1.2, which puts them at 120 and 180.
            double fSize = fontSize / 10 ;

            FormattedText formatted_Resolution = new FormattedText(MetadataVideo.Resolution, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            drawingContext.DrawText(formatted_Resolution, new Point(x, 0));
            FormattedText formatted_Framerate = new FormattedText(" @" + MetadataVideo.Framerate, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            // The frame rate starts exactly where the measured resolution text ends, so the two
            // read as one string.
            drawingContext.DrawText(formatted_Framerate, new Point(formatted_Resolution.Width, 0));

            x = x + 100 * fSize;
            FormattedText formatted_fourCC = new FormattedText(MetadataVideo.FourCC + "", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            drawingContext.DrawText(formatted_fourCC, new Point(x, 0));
            FormattedText formatted_length = new FormattedText(MetadataVideo.Length, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            // Length is right-aligned with a 4-unit gap from the element's current width.
            drawingContext.DrawText(formatted_length, new Point(actualWidth - formatted_length.Width - 4, 0));

            x = x + 50 * fSize;
            FormattedText formatted_Bitrate = new FormattedText(MetadataVideo.Bitrate, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontSize, secondary, null, TextFormattingMode.Display);
            // Bitrate is drawn only if it ends more than 10 units before the length text begins.
            // For example, width 400 with a length 60 wide leaves room up to 330, so a bitrate
            // starting at 180 must be under 150 wide.
            if (actualWidth - formatted_length.Width - 10 > x + formatted_Bitrate.Width) {
                drawingContext.DrawText(formatted_Bitrate, new Point(x, 0));
            }

        }

        public cMetadataVideo MetadataVideo {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (cMetadataVideo)GetValue(MetadataVideoProperty); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(MetadataVideoProperty, value); }
        }

        /// <summary>
        /// Empty callback; the AffectsRender option triggers the redraw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
        }
    }
}
