/*
 * Draws a block of metadata text below an item. A string dependency property is bound one-way to
 * the MetadataTextContent of the data context, and any change to it triggers a redraw. OnRender
 * lays the text out in small Consolas, wrapped to the control's width. Each render also positions
 * and sizes the element: it sets a top margin equal to the configured item height and a height
 * equal to the text height, capped at the configured maximum.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Data;
using System.Globalization;
using Melratra.Properties;

namespace Melratra
{
    class MetadataTextContentBlock : FrameworkElement
    {
        #region public dependency properties

        /// <summary>
        /// AffectsRender makes every new value invalidate the visual, so OnRender runs again; the
        /// default is null, which makes OnRender draw nothing.
        /// </summary>
        public static readonly DependencyProperty MetadataTextContentProperty =
                DependencyProperty.Register("MetadataTextContent",
                    typeof(string),
                    typeof(MetadataTextContentBlock),
                    new FrameworkPropertyMetadata(
                        null,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        new PropertyChangedCallback(OnMyDataChanged)));

        //My MetadataTextContent property
        public string MetadataTextContent
        {
            get { return (string)GetValue(MetadataTextContentProperty); }
            set { SetValue(MetadataTextContentProperty, value); }
        }

        #endregion

        #region constructor

        public MetadataTextContentBlock()
               : base()
        {
            MinHeight = 0;
            MinWidth = 0;

            // The path is resolved against whatever object is this element's DataContext, so each
            // instance shows that object's MetadataTextContent without the caller setting the
            // property directly.
            Binding b = new Binding("MetadataTextContent");
            b.Mode = BindingMode.OneWay;
            b.AsyncState = true;
            
            this.VerticalAlignment = VerticalAlignment.Top;
            
            BindingOperations.SetBinding(this,
                MetadataTextContentProperty,
                b);
        }

        #endregion

        #region overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (MetadataTextContent == null)
                return;

            // The top margin is reapplied on every render, so a changed ItemHeight setting takes
            // effect at the next redraw.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);

            double startX = 0;
            double contentLength = ActualWidth;
            Brush fontBrush = (Brush)System.Windows.Application.Current.TryFindResource("TextSecondaryBrush");
            fontBrush.Freeze();
            Typeface typeface = new Typeface("Consolas");
            double fontSize = 8;
            double dpif = fontSize / 10;
            FormattedText text = new FormattedText(MetadataTextContent, CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, typeface, fontSize, fontBrush, null, TextFormattingMode.Display);

            // Wrapping at ActualWidth makes the text taller as it gains lines. For example, text
            // 30 units high with MetaTextHeight 20 gives the element a height of 20. A cap of 0
            // gives a height of 0, and then nothing is drawn.
            text.MaxTextWidth = contentLength;
            double textHeight = text.Height;
            if (textHeight > Settings.Default.MetaTextHeight)
                textHeight = Settings.Default.MetaTextHeight;

            this.Height = textHeight;

            if (textHeight > 0)
                drawingContext.DrawText(text, new System.Windows.Point(startX, 0));
        }

        #endregion

        #region dependency property events

        async private static void OnMyDataChanged(DependencyObject obj,
                     DependencyPropertyChangedEventArgs args)
        {

        }

        #endregion
    }
}
