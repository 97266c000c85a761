using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Gets the Windows shell's thumbnail of a file (the picture Explorer shows), through
    /// IShellItemImageFactory. Windows only; call it from an STA thread (FactorySTA).
    /// </summary>
    public class cShellThumb
    {
        /// <summary>
        /// Gets the thumbnail of a file, fitted into a square of the given size.
        /// </summary>
        /// <param name="path">The full path of the file.</param>
        /// <param name="size">The longest side in pixels.</param>
        /// <returns>The frozen thumbnail, or null when the shell has none for this file.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BitmapSource GetThumbnail(string path, int size)
        {
            return GetShellImage(path, size, SIIGBF.SIIGBF_RESIZETOFIT | SIIGBF.SIIGBF_THUMBNAILONLY);
        }

        /// <summary>
        /// Gets a small (32 pixel) thumbnail of a file.
        /// </summary>
        /// <param name="path">The full path of the file.</param>
        /// <returns>The frozen thumbnail, or null when the shell has none for this file.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BitmapSource GetThumbnailSmall(string path)
        {
            return GetThumbnail(path, 32);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BitmapSource GetShellImage(string path, int size, SIIGBF flags)
        {
            if (string.IsNullOrEmpty(path) || size < 1)
                return null;

            IShellItemImageFactory factory = null;
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                Guid iid = typeof(IShellItemImageFactory).GUID;
                int hr = NativeMethods.SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out factory);
                if (hr != 0 || factory == null)
                    return null;

                hr = factory.GetImage(new SIZE { cx = size, cy = size }, flags, out hBitmap);
                if (hr != 0 || hBitmap == IntPtr.Zero)
                    return null;

                return BitmapSourceFromHBitmap(hBitmap);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                    NativeMethods.DeleteObject(hBitmap);
                if (factory != null)
                    Marshal.ReleaseComObject(factory);
            }
        }

        /// <summary>
        /// Copies the shell's 32 bit DIB into a frozen BitmapSource, keeping its alpha channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BitmapSource BitmapSourceFromHBitmap(IntPtr hBitmap)
        {
            DIBSECTION dib = new DIBSECTION();
            int got = NativeMethods.GetObject(hBitmap, Marshal.SizeOf(typeof(DIBSECTION)), ref dib);

            BitmapSource result;
            if (got == Marshal.SizeOf(typeof(DIBSECTION)) && dib.dsBm.bmBitsPixel == 32 && dib.dsBm.bmBits != IntPtr.Zero)
            {
                int width = dib.dsBm.bmWidth;
                int height = dib.dsBm.bmHeight;
                int stride = dib.dsBm.bmWidthBytes;
                byte[] pixels = new byte[stride * height];

                // A positive header height means the rows are stored bottom-up.
                bool bottomUp = dib.dsBmih.biHeight > 0;
                for (int row = 0; row < height; row++)
                {
                    int source = bottomUp ? height - 1 - row : row;
                    Marshal.Copy(IntPtr.Add(dib.dsBm.bmBits, source * stride), pixels, row * stride, stride);
                }

                // Pictures without transparency may come with every alpha byte at 0; they are
                // read without alpha, or they would be invisible.
                bool hasAlpha = false;
                for (int i = 3; i < pixels.Length; i += 4)
                {
                    if (pixels[i] != 0)
                    {
                        hasAlpha = true;
                        break;
                    }
                }

                result = BitmapSource.Create(width, height, 96, 96,
                    hasAlpha ? PixelFormats.Pbgra32 : PixelFormats.Bgr32, null, pixels, stride);
            }
            else
            {
                result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                    System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }

            // Made on a worker thread and shown on the UI thread.
            result.Freeze();
            return result;
        }

        #region interop

        [Flags]
        private enum SIIGBF
        {
            SIIGBF_RESIZETOFIT = 0x00,
            SIIGBF_BIGGERSIZEOK = 0x01,
            SIIGBF_MEMORYONLY = 0x02,
            SIIGBF_ICONONLY = 0x04,
            SIIGBF_THUMBNAILONLY = 0x08,
            SIIGBF_INCACHEONLY = 0x10
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SIZE
        {
            public int cx;
            public int cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            public IntPtr bmBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DIBSECTION
        {
            public BITMAP dsBm;
            public BITMAPINFOHEADER dsBmih;
            public uint dsBitfields0;
            public uint dsBitfields1;
            public uint dsBitfields2;
            public IntPtr dshSection;
            public uint dsOffset;
        }

        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm);
        }

        private static class NativeMethods
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int SHCreateItemFromParsingName(
                [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
                IntPtr pbc,
                ref Guid riid,
                [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory ppv);

            [DllImport("gdi32.dll", EntryPoint = "GetObjectW")]
            public static extern int GetObject(IntPtr hgdiobj, int cbBuffer, ref DIBSECTION lpvObject);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeleteObject(IntPtr hObject);
        }

        #endregion
    }
}
