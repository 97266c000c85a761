/*
 * Draws one line of audio metadata as text under a list item, taking a cMetadataAudio from the
 * data context through a one-way binding set up in the constructor. Sample rate and sample size
 * are placed from the left in fixed steps, and length is aligned to the right edge. Channels and
 * bitrate are added only while they still fit beside the length.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;



namespace Melratra
{
    class MetadataAudioBlock : FrameworkElement
    {





        //Metadata
        public static readonly DependencyProperty MetadataAudioProperty = DependencyProperty.Register("MetadataAudio", typeof(cMetadataAudio), typeof(MetadataAudioBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMyDataChanged));
        /// <summary>
        /// Wrapper over MetadataAudioProperty, which is registered with AffectsRender, so every new
        /// value triggers OnRender again.
        /// </summary>
        public cMetadataAudio MetadataAudio
        {
            get { return (cMetadataAudio)GetValue(MetadataAudioProperty); }
            set { SetValue(MetadataAudioProperty, value); }
        }



        public MetadataAudioBlock()
        {
            MinHeight = 0;
            MinWidth = 0;
            // With no Source set, the path resolves against the element's DataContext.
            Binding binding = new Binding("MetadataAudio");
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;

            // One text line is taken as 4/3 of the font size; an ItemFontSize of 12 gives a height
            // of 16.
            double x = Melratra.Properties.Settings.Default.ItemFontSize * 4 / 3;
            this.Height = x;
           
            
            this.VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataAudioProperty, binding);




        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if(MetadataAudio == null) return;
            // Each render sets the top margin to ItemHeight, which places this line below the
            // item's main row.
            Margin = new Thickness(0, Melratra.Properties.Settings.Default.ItemHeight, 0, 0);

            double xpos = 0;
            Brush b_brush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            b_brush.Freeze();

            double fontsize = Melratra.Properties.Settings.Default.ItemFontSize;
            // The column step is 50 * z, so it scales with the font: at size 12, z is 1.2 and each
            // step is 60 units.
            double z = fontsize / 10;

            double audiolength_width = ActualWidth;
            FormattedText samplerate = new FormattedText(MetadataAudio.SampleRate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(samplerate, new Point(xpos, 0));
            xpos = xpos + 50 * z;

            FormattedText samplesize = new FormattedText(MetadataAudio.SampleSize, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(samplesize, new Point(xpos, 0));

            FormattedText length = new FormattedText(MetadataAudio.Length, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            // Length is placed 4 units in from the right edge, and it is measured before the
            // optional columns because their fit checks use its width.
            drawingContext.DrawText(length, new Point(audiolength_width - length.Width-4, 0));
            xpos = xpos + 50 * z;

            FormattedText channels = new FormattedText(MetadataAudio.Channels, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            // Channels are drawn at the second step only if their width, the length text and 10
            // units of spacing fit inside ActualWidth; otherwise rendering stops, so bitrate is
            // skipped as well.
            if (xpos + channels.Width + length.Width + 10 < audiolength_width)
                drawingContext.DrawText(channels, new Point(xpos, 0));
            else return;
            xpos = xpos + 50 * z;

            FormattedText bitrate = new FormattedText(MetadataAudio.Bitrate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            if (xpos + bitrate.Width + length.Width+10 < audiolength_width)
                drawingContext.DrawText(bitrate, new Point(xpos, 0));
            else return;
        }
        /// <summary>
        /// The body is empty; repainting relies on the AffectsRender flag.
        /// </summary>
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
