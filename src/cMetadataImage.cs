/*
 * Draws an image's metadata as text rows inside a custom WPF element, and defines the two plain
 * classes that hold that metadata. MetadataBlock gets a cMetadataImage through a one-way binding
 * on its MetadataImage dependency property. Because that property is registered with
 * AffectsRender, each new value makes WPF call OnRender again. OnRender places the strings at
 * fixed multiples of the item font size taken from Settings. The first row shows resolution, color
 * space and DPI; a second row, a GPS label and the date and time appear only when the settings
 * flag and the data allow it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melratra.Properties;

// This file serves as both a class for metadata data and a custom WPF subclassed element

namespace Melratra
{
    /// <summary>
    /// Element that draws its text directly in OnRender instead of containing child text controls,
    /// so every position and size below is computed by hand.
    /// </summary>
    class MetadataBlock : FrameworkElement
    {
        /// <summary>
        /// Registered in the static constructor with AffectsRender, so assigning a new
        /// cMetadataImage redraws the element.
        /// </summary>
        public static readonly DependencyProperty MetadataImageProperty;
        public MetadataBlock()
        {
            MinHeight = 0;
            MinWidth = 0;
            // The top margin is one item height from Settings, which pushes the metadata rows
            // below a line of that height.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);
            // The binding has no explicit source, so it reads the MetadataImage property of
            // whatever DataContext the element inherits.
            var textBodyBinding = new System.Windows.Data.Binding("MetadataImage");
            textBodyBinding.Mode = System.Windows.Data.BindingMode.OneWay;
            textBodyBinding.AsyncState = true;
            System.Windows.Data.BindingOperations.SetBinding(this, MetadataImageProperty, textBodyBinding);
            this.VerticalAlignment = VerticalAlignment.Top;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Nothing is drawn until a metadata object is present and marked valid, so an empty or
            // invalid image leaves the element blank.
            if (MetadataImage == null) return;
            if (!MetadataImage.isValid) return;

            double leftoffset = 0.0;
            double maxwidth = ActualWidth;
            // The brush comes from the application resources and is frozen before it is shared by
            // every FormattedText in this pass.
            Brush TextBrush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            TextBrush.Freeze();
            double width = Settings.Default.ItemFontSize;
            // All horizontal spacing is expressed in tenths of the font size. With font size 12,
            // row8 is 1.2, so the first column is 120 pixels wide and each later column is 60.
            double row8 = width / 10.0;

            var ExifAperture = new FormattedText(MetadataImage.resolution, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(ExifAperture, new Point(leftoffset, 0.0));
            leftoffset += 100.0 * row8;

            var ExifColorProfile = new FormattedText(MetadataImage.colorSpace, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(ExifColorProfile, new Point(leftoffset , 0.0));
            leftoffset +=  50.0 * row8;
            var ExifImageDPI = new FormattedText(MetadataImage.DPI, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            // DPI is the last column of row one and is drawn only if it fits entirely inside
            // ActualWidth. With font 12 it starts at 180, so a 40-pixel string needs a width above
            // 220.
            if (leftoffset + ExifImageDPI.Width < maxwidth)
                drawingContext.DrawText(ExifImageDPI, new Point(leftoffset, 0.0));


            // The second row depends on a user setting and needs at least one non-blank focal
            // length, aperture or shutter value. ISO alone does not make the row appear.
            if (Settings.Default.MetaImageRow2 == false)
                return;
            // The second row sits one and a third font sizes down, for example 16 pixels for font
            // 12. Height is then set to twice that, 32.
            double offset = Settings.Default.ItemFontSize * 4 / 3;
            if ((string.IsNullOrWhiteSpace(MetadataImage.mm) == false)
                || (string.IsNullOrWhiteSpace(MetadataImage.F) == false)
                || (string.IsNullOrWhiteSpace(MetadataImage.Shutter) == false))
                Height = 2 * offset;
            else
                return;
                    
                    // Resetting the offset makes the second row start again at the left edge.
                    leftoffset = 0.0;

            var FocalLengthIn35mmFilm = new FormattedText(MetadataImage.mm, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(FocalLengthIn35mmFilm, new Point(leftoffset, offset));
            leftoffset +=  50.0 * row8;
            var ExifAperture2 = new FormattedText(MetadataImage.F, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(ExifAperture2, new Point(leftoffset , offset));
            leftoffset +=  50.0 * row8;
            var ExifExp2 = new FormattedText(MetadataImage.Shutter, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(ExifExp2, new Point(leftoffset , offset));
            leftoffset +=  50.0 * row8;
            var Isodata = new FormattedText(MetadataImage.ISO, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            // ISO gets the same fit-in-width test as DPI on the first row.
            if (leftoffset + Isodata.Width < maxwidth)
                drawingContext.DrawText(Isodata, new Point(leftoffset , offset));

            if (MetadataImage.GPSInfo != null && MetadataImage.GPSInfo.IsValid == true)
            {

                var datatake = new FormattedText("GPS DATA", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
                // The GPS label goes on a third line at twice the row offset. It depends only on
                // GPSInfo being present and valid, not on any coordinates.
                drawingContext.DrawText(datatake, new Point(0.0, offset * 2));
            }

            // File width checking
            double datewidth = (double)Application.Current.Resources["FileDateWidth"];
            // These column widths are read by key and cast to double, so each resource must exist
            // and hold a double.
            double timewidth = (double)Application.Current.Resources["FileTimeWidth"];
            double sizewidth = (double)Application.Current.Resources["FileSizeWidth"];

            var DateFormatted = new FormattedText(MetadataImage.DateTaken.ToString("d"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
            // The date's left edge is placed so that date, time and size columns fit at the right
            // edge with a 7-pixel gap. For example, width 600, date 60, time 50 and size 80 give a
            // position of 403.
            double position = maxwidth - DateFormatted.Width - timewidth - sizewidth - 7;


            // Here leftoffset has advanced past the second-row columns, 180 for font 12. Date and
            // time are drawn on row one only if that point plus the DPI width and 4 pixels stays
            // left of the date position. This code is reached only when the second row was drawn.
            if (leftoffset + ExifImageDPI.Width + 4 < position)
            {
                drawingContext.DrawText(DateFormatted, new Point(position, 0.0));
                var TimeFormatted = new FormattedText(MetadataImage.DateTaken.ToString("t"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, width, TextBrush, null, TextFormattingMode.Display);
                // The time is right-aligned against the size column, ending sizewidth pixels
                // before the right edge.
                drawingContext.DrawText(TimeFormatted, new Point(maxwidth - TimeFormatted.Width - sizewidth, 0.0));
            }

        }
        private void CreateFields()
        {
            return;
        }
        public cMetadataImage MetadataImage
        {
            get { return (cMetadataImage)GetValue(MetadataImageProperty); }
            set { SetValue(MetadataImageProperty, value); }
        }
        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            return;
        }

        static MetadataBlock()
        {
            MetadataImageProperty = DependencyProperty.Register("MetadataImage", typeof(cMetadataImage), typeof(MetadataBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMyDataChanged));

        }
    }
    /// <summary>
    /// Holds location data as strings. IsValid is false until something sets it, and MetadataBlock
    /// draws its GPS label only when IsValid is true.
    /// </summary>
    public class cGPSInfo
    {
        private bool isValid;
        private string latitude;
        private string longitude;
        private string altitude;
        private string latns;
        private string longew;

        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                if (value != isValid)
                {
                    isValid = value;
                }
            }
        }

        public string Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        
        public string Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        
        public string Altitude
        {
            get { return altitude; }
            set { altitude = value; }
        }
        public string LatNS
        {
            get { return latns; }
            set { latns = value; }
        }
        public string LongEW
        {
            get { return longew; }
            set { longew = value; }
        }

        public cGPSInfo()
        {

            isValid = false;


        }

    }

    /// <summary>
    /// Holds metadata values as already-formatted strings that MetadataBlock draws unchanged.
    /// isValid gates all drawing, and a DateTaken that is never set stays at DateTime.MinValue.
    /// </summary>
    public class cMetadataImage
    {
        private string focalLengthIn35mmFilm;
        private string exifAperture;
        private string exifShutterSpeed;
        private string exifExposureMode;
        private string exifISOSpeedRatings;
        private string exifDPI;
        private bool imageValid;
        private string flashMode;
        private string imageResolution;
        private string imageColorSpace;
        private cGPSInfo gpsInfo;
        private DateTime datetaken;
        /// <summary>
        /// mm, F and Shutter decide whether the second row is drawn at all, while ISO is drawn
        /// there only as its last column.
        /// </summary>
        public string mm { get => focalLengthIn35mmFilm; set => focalLengthIn35mmFilm = value; }
        public string F { get => exifAperture; set => exifAperture = value; }
        public string Shutter { get => exifShutterSpeed; set => exifShutterSpeed = value; }
        public string ExpComp { get => exifExposureMode; set => exifExposureMode = value; }
        public string ISO { get => exifISOSpeedRatings; set => exifISOSpeedRatings = value; }
        public string DPI { get => exifDPI; set => exifDPI = value; }
        public bool isValid
        {
            get => imageValid;
            set => imageValid = value;
        }
        public string flash
        {
            get => flashMode;
            set => flashMode = value;
        }

        public string resolution
        {
            get => imageResolution;
            set => imageResolution = value;
        }

        public string colorSpace
        {
            get => imageColorSpace;
            set => imageColorSpace = value;
        }

        /// <summary>
        /// Stays null unless assigned, and the renderer checks for null before reading IsValid.
        /// </summary>
        public cGPSInfo GPSInfo { get => gpsInfo; set => gpsInfo = value; }
        public DateTime DateTaken { get => datetaken; set => datetaken = value; }

        public cMetadataImage()
        {

        }
    }
}
