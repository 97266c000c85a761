using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Drag cursors drawn by WPF: an arrow whose point is the hot spot and, beside it, a badge
    /// with the operation and the dragged items.
    /// </summary>
    internal static class CursorHelper
    {
        // A cursor image is at most 256 pixels each way.
        private const int MaxCursorSize = 256;

        /// <summary>
        /// A cursor for dragging files: operation ("COPY", "MOVE", or "" for none) in bold,
        /// then the first item's name and how many more follow.
        /// </summary>
        public static Cursor CreateCursor(string operation, StringCollection files)
        {
            TextBlock text = new TextBlock();
            text.Foreground = SystemColors.InfoTextBrush;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.MaxWidth = MaxCursorSize - 40;
            if (!string.IsNullOrEmpty(operation))
            {
                text.Inlines.Add(new Bold(new Run(operation)));
                text.Inlines.Add(new LineBreak());
            }
            if (files != null && files.Count > 0)
            {
                string first = files[0] ?? "";
                string name = System.IO.Path.GetFileName(first.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                text.Inlines.Add(new Run(string.IsNullOrEmpty(name) ? first : name));
                if (files.Count > 1)
                    text.Inlines.Add(new Run(" +" + (files.Count - 1)));
            }

            Border badge = new Border();
            badge.Background = SystemColors.InfoBrush;
            badge.BorderBrush = Brushes.Gray;
            badge.BorderThickness = new Thickness(1);
            badge.Padding = new Thickness(4, 2, 4, 2);
            badge.Margin = new Thickness(14, 20, 0, 0);
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = VerticalAlignment.Top;
            badge.Child = text;

            System.Windows.Shapes.Path arrow = new System.Windows.Shapes.Path();
            arrow.Data = Geometry.Parse("M0.5,0.5 L0.5,16.5 L4.5,12.5 L7.5,19.5 L9.5,18.5 L6.5,11.5 L11.5,11.5 Z");
            arrow.Fill = Brushes.Black;
            arrow.Stroke = Brushes.White;
            arrow.StrokeThickness = 1;
            arrow.HorizontalAlignment = HorizontalAlignment.Left;
            arrow.VerticalAlignment = VerticalAlignment.Top;

            Grid cursor = new Grid();
            cursor.Children.Add(badge);
            cursor.Children.Add(arrow);

            return CreateCursor(cursor, 0, 0);
        }

        /// <summary>
        /// Renders element at its desired size (96 dpi, cut at 256 pixels) and makes it a cursor
        /// whose hot spot is (hotSpotX, hotSpotY).
        /// </summary>
        private static Cursor CreateCursor(UIElement element, int hotSpotX, int hotSpotY)
        {
            element.Measure(new Size(MaxCursorSize, MaxCursorSize));
            element.Arrange(new Rect(element.DesiredSize));
            element.UpdateLayout();

            int width = Math.Max(1, Math.Min(MaxCursorSize, (int)Math.Ceiling(element.DesiredSize.Width)));
            int height = Math.Max(1, Math.Min(MaxCursorSize, (int)Math.Ceiling(element.DesiredSize.Height)));

            RenderTargetBitmap rendered = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            rendered.Render(element);

            // Cursor images hold plain (not premultiplied) alpha.
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(rendered, PixelFormats.Bgra32, null, 0);
            int stride = width * 4;
            byte[] pixels = new byte[stride * height];
            bgra.CopyPixels(pixels, stride, 0);

            return new Cursor(new MemoryStream(CursorFile(pixels, width, height, hotSpotX, hotSpotY)));
        }

        /// <summary>
        /// The bytes of a .cur file holding one 32-bit image: the header, its one entry with the
        /// hot spot, then the bitmap bottom-up followed by the mask (set where fully transparent).
        /// </summary>
        private static byte[] CursorFile(byte[] pixels, int width, int height, int hotSpotX, int hotSpotY)
        {
            int stride = width * 4;
            int maskStride = ((width + 31) / 32) * 4;
            int imageSize = 40 + stride * height + maskStride * height;

            MemoryStream file = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(file);

            // ICONDIR: reserved, type 2 (cursor), one image.
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);

            // ICONDIRENTRY: 256 is written as 0.
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)hotSpotX);
            writer.Write((short)hotSpotY);
            writer.Write(imageSize);
            writer.Write(6 + 16);

            // BITMAPINFOHEADER: the height counts the colour bitmap and the mask.
            writer.Write(40);
            writer.Write(width);
            writer.Write(height * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(stride * height + maskStride * height);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);

            for (int y = height - 1; y >= 0; y--)
                writer.Write(pixels, y * stride, stride);

            byte[] maskRow = new byte[maskStride];
            for (int y = height - 1; y >= 0; y--)
            {
                Array.Clear(maskRow, 0, maskStride);
                for (int x = 0; x < width; x++)
                {
                    if (pixels[y * stride + x * 4 + 3] == 0)
                        maskRow[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                writer.Write(maskRow);
            }

            writer.Flush();
            return file.ToArray();
        }
    }
}
