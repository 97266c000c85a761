/*
 * Draws a cMetadataOther as one line of text, with Left at the left edge and Right aligned to the
 * right edge, both in the global typeface at the item font size. The element binds its
 * MetadataOther dependency property one-way to a MetadataOther path on its data context. The
 * property is registered with AffectsRender, so a new value makes WPF call OnRender again.
 * OnRender also sets the element's top margin and its height from the item settings.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using Melratra.Properties;

namespace Melratra
{
    class MetadataOtherBlock : FrameworkElement
    {
        public static readonly DependencyProperty MetadataOtherProperty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataOtherBlock()
        {
            this.MinHeight = 0;
            MinWidth = 0;


            Binding binding = new Binding("MetadataOther");
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataOtherProperty, binding);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // A null value draws nothing and leaves Margin and Height as they were.
            if (MetadataOther == null)
                return;

            // Offsets the block from the top of its layout slot by one item height; it is set on
            // every render with a value.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);

            double X0 = 0;
            double X2 = this.ActualWidth;

            var brush = (System.Windows.Media.Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            brush.Freeze();

            double textsize = Settings.Default.ItemFontSize;
            double textspace = (textsize / 10);

            //we want nothing to render if there is nothing to pass
            if (string.IsNullOrWhiteSpace(MetadataOther.Left) && string.IsNullOrWhiteSpace(MetadataOther.Right))
                return;

            // Row height is 4/3 of the font size, so a font size of 12 gives 16. It is set only
            // when at least one side has text.
            double rowHeight = Settings.Default.ItemFontSize * 1.33333333;
            Height = rowHeight;





            FormattedText LFT = new FormattedText(
            MetadataOther.Left ?? "",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            cHelper.TypefaceGlobal,
            textsize,
            brush,
            null,
            TextFormattingMode.Display
            );


            //Don't bother rendering if the row is really small.
            if (rowHeight < 1)
                return;

            drawingContext.DrawText(LFT, new Point(X0, 0));

            // A null Right is drawn as empty text too.
            FormattedText RGT = new FormattedText(
            MetadataOther.Right ?? "",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            cHelper.TypefaceGlobal,
            textsize,
            brush,
            null,
            TextFormattingMode.Display
            );

            // Right text ends 4 px before the right edge; for example, a 200 px wide element with
            // 50 px of text puts it at x = 146.
            drawingContext.DrawText(RGT, new Point(X2 - RGT.Width - 4, 0));
        }


        public cMetadataOther MetadataOther
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (cMetadataOther)GetValue(MetadataOtherProperty);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(MetadataOtherProperty, value);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MetadataOtherBlock()
        {
            // AffectsRender makes any new MetadataOther value invalidate the rendering; the
            // default value is null.
            MetadataOtherProperty = DependencyProperty.Register("MetadataOther", typeof(cMetadataOther), typeof(MetadataOtherBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged)));
        }
    }
}
