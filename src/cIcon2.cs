/*
 * Turns shell icons for files and folders into frozen WPF ImageSources. Each public method picks
 * Shell32 flags and calls one private helper. The helper gets a native icon handle through
 * Shell32.GetFileIcon, clones it into a managed Icon and destroys the handle. The public method
 * then converts that Icon with IconUtilities.ToImageSource inside a using block. A null or blank
 * path, a zero handle or any exception during conversion returns null instead of an image.
 */
using System;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Melratra
{
    public class cIcon2
    {

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int DestroyIcon(IntPtr hIcon); // Needed to not leak handles 


        private Icon GetShellIcon(string path, Shell32.FileAttributes size, bool addOverlays = false)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // Compared with the folder helper, this adds UseFileAttributes and TypeName to the
            // flags.
            Shell32.FileAttributes flags = Shell32.FileAttributes.Icon | Shell32.FileAttributes.SmallIcon | Shell32.FileAttributes.UseFileAttributes | Shell32.FileAttributes.TypeName;
            if (addOverlays) flags |= Shell32.FileAttributes.AddOverlays;
            IntPtr hIcon = Shell32.GetFileIcon(path, flags);

            if (hIcon == IntPtr.Zero)
                return null;
            // FromHandle does not take ownership of the handle, so the clone is what keeps the
            // returned Icon valid after the handle is destroyed.
            Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
            DestroyIcon(hIcon); // Cleanup copied icon...
            return icon;

        }

        private Icon GetShellFolderIcon(string path, Shell32.FileAttributes size, bool addOverlays = false)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            Shell32.FileAttributes flags = Shell32.FileAttributes.Icon | Shell32.FileAttributes.SmallIcon;
            if (addOverlays) flags |= Shell32.FileAttributes.AddOverlays;
            IntPtr hIcon = Shell32.GetFileIcon(path, flags);

            if (hIcon == IntPtr.Zero)
                return null;
            Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
            DestroyIcon(hIcon); // Cleanup copied icon...
            return icon;

        }
        
        private Icon GetShellStockFolderIcon(string path, Shell32.FileAttributes size)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // The caller's size flags, including any overlay flag, are passed through unchanged as
            // the whole flag set.
            IntPtr hIcon = Shell32.GetFileIcon(path, size);

            if (hIcon == IntPtr.Zero)
                return null;
            Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
            DestroyIcon(hIcon); // Cleanup copied icon...
            return icon;

        }

        public ImageSource GetFolderIcon(string mypath, bool big = false, bool addOverlays = false)
        {
            ImageSource imgsrc = null;
            // The using block will make sure we clean up the icon
            try
            {
                Shell32.FileAttributes size;
                // For example, big = true with addOverlays = true gives LargeIcon | AddOverlays.
                if (big)
                    size = Shell32.FileAttributes.LargeIcon;
                else
                    size = Shell32.FileAttributes.SmallIcon;

                if (addOverlays) size |= Shell32.FileAttributes.AddOverlays;

                // The conversion runs inside the using block, while the Icon and its handle are
                // still alive.
                using (Icon ico = GetShellStockFolderIcon(mypath, size))
                {
                    imgsrc = IconUtilities.ToImageSource(ico);
                }
                if (imgsrc != null)
                    imgsrc.Freeze(); //Freeze to allow using in thread 
            }
            catch (Exception ex) { }
            return imgsrc;
        }

        public ImageSource GetFileIcon(string mypath, bool addOverlays = false)
        {
            ImageSource imgsrc = null;
            // The using block will make sure we clean up the icon
            try
            {

                // The file helper always requests the small icon, whatever size is passed here.
                using (Icon ico = GetShellIcon(mypath, Shell32.FileAttributes.SmallIcon, addOverlays))
                {
                    imgsrc = IconUtilities.ToImageSource(ico);
                }
                if (imgsrc != null)
                    imgsrc.Freeze(); //Freeze to allow using in thread 
            }
            catch (Exception ex) { }
            return imgsrc;
        }

        /// <summary>
        /// Two-argument calls such as GetFolderIcon(path, true) resolve to this overload, because
        /// the three-parameter overload would need a default value. The result is always a small
        /// icon, and the flag only adds overlays.
        /// </summary>
        public ImageSource GetFolderIcon(string mypath, bool addOverlays = false)
        {
            ImageSource imgsrc = null;
            // The using block will make sure we clean up the icon
            try
            {

                using (Icon ico = GetShellFolderIcon(mypath, Shell32.FileAttributes.SmallIcon, addOverlays))
                {
                    imgsrc = IconUtilities.ToImageSource(ico);
                }
                if (imgsrc != null)
                    imgsrc.Freeze(); //Freeze to allow using in thread 
            }
            catch (Exception ex) { }
            return imgsrc;
        }
    }
	
	static class IconUtilities
		{
			/// <summary>
			/// Extension method. Int32Rect.Empty converts the whole icon and empty size options
			/// keep its native size; a null Icon returns null, so callers need no separate check.
			/// </summary>
			public static ImageSource ToImageSource(this Icon icon)
			{
				if (icon == null)
					return null;

				ImageSource imageSource = System.Windows
						.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				return imageSource;
			}
		}
}
