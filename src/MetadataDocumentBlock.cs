/*
 * Draws document metadata under a list item, bound one way to the MetadataDocument of its data
 * context. The MetaDocumentRow2 setting decides both the height set in the constructor and whether
 * OnRender draws a second row. The page count is aligned to the right of the first row. An
 * optional title takes the first row and pushes the author down one line, and the second row adds
 * details and the character count.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;


namespace Melratra
{
    class MetadataDocumentBlock : FrameworkElement
    {





        //Metadata
        public static readonly DependencyProperty MetadataDocumentProperty = DependencyProperty.Register("MetadataDocument", typeof(cMetadataDocument), typeof(MetadataDocumentBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMyDataChanged));
        /// <summary>
        /// Wrapper over MetadataDocumentProperty, which is registered with AffectsRender, so every
        /// new value repaints the block.
        /// </summary>
        public cMetadataDocument MetadataDocument
        {
            get { return (cMetadataDocument)GetValue(MetadataDocumentProperty); }
            set { SetValue(MetadataDocumentProperty, value); }
        }



        public MetadataDocumentBlock()
        {
            

            Binding binding = new Binding("MetadataDocument");
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;

            // Line height is 4/3 of the font size: with ItemFontSize 12 a line is 16 and the
            // two-row block is 32.
            double line = Melratra.Properties.Settings.Default.ItemFontSize * 4 /3;

            if(Melratra.Properties.Settings.Default.MetaDocumentRow2)
                this.Height = line *2;
            else this.Height = line;


            this.VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataDocumentProperty, binding);




        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The margin is set before the null check, so even a block without metadata sits
            // ItemHeight below the item's top.
            Margin = new Thickness(0, Melratra.Properties.Settings.Default.ItemHeight, 0, 0);
            if (MetadataDocument == null) return;

            double xpos = 0;
            double audiolength_width = ActualWidth;

            Brush b_brush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            b_brush.Freeze();

            double fontsize = Melratra.Properties.Settings.Default.ItemFontSize;
            double z = fontsize / 10;
            double line = Melratra.Properties.Settings.Default.ItemFontSize * 4 / 3;



            //First Row
            double ypos = 0;
            // A non-blank title is drawn at y=0 and moves the author to y=line; with no title, the
            // author shares the first row with the page count.
            if(!string.IsNullOrWhiteSpace(MetadataDocument.Title)) {

                FormattedText title = new FormattedText(MetadataDocument.Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
                drawingContext.DrawText(title, new Point(xpos, 0));
                ypos = line;
            }


            FormattedText author = new FormattedText(MetadataDocument.Author, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(author, new Point(xpos, ypos));

            FormattedText pages = new FormattedText(MetadataDocument.Pages, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            // The page count is placed 4 units in from the right edge and always stays on the
            // first row.
            drawingContext.DrawText(pages, new Point(audiolength_width - pages.Width-4, 0));






            // This is the same setting the constructor used to choose the height; when it is off,
            // only the first row is drawn.
            if (!Melratra.Properties.Settings.Default.MetaDocumentRow2)
                return;

            //Second Row
            FormattedText details = new FormattedText(MetadataDocument.Details, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            // Details sit one line under the author, which is y=line without a title and y=2*line
            // with one.
            drawingContext.DrawText(details, new Point(0, ypos + line));

            FormattedText chars = new FormattedText(MetadataDocument.Characters, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, b_brush, null, TextFormattingMode.Display);
            // The character count is fixed at y=line and aligned to the right like the page count.
            drawingContext.DrawText(chars, new Point(audiolength_width - chars.Width - 4, line));

        }
        /// <summary>
        /// The body is empty; repainting comes from the AffectsRender flag.
        /// </summary>
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
