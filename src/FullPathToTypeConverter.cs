/*
 * Turns a file path into a text description of its file type. A blank extension gives "N/A", and
 * two extensions have fixed labels. Any other path is described through a shell browser object,
 * which merges its perceived-type and element-type columns. Any exception gives an empty string,
 * and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FullPathToTypeConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string path = (string)value;
                string ext = Path.GetExtension(path);

                if (string.IsNullOrWhiteSpace(ext))
                    return "N/A";

                // The extension comparison is exact and case-sensitive, so ".2DO" goes on to the
                // shell lookup.
                if (ext == ".2do")
                    return "To Do Task";

                if (ext == ".2dx")
                    return "Finished To Do Task";

                string type = "";
                using (var sb = new Jam.Shell.ShellBrowser(path))
                {
                    string ptype = sb.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnPerceivedType, false);
                    string etype = sb.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnElementType, false);

                    // Example: "Text" and "Text" give "Text"; a perceived type of "Unspecified"
                    // gives the element type alone; "Image" with "PNG File" gives "Image | PNG
                    // File".
                    if (ptype == etype)
                        type = ptype;
                    else if (ptype == "Unspecified")
                    {
                        type = etype;
                    }
                    else
                    {
                        type = ptype + " | " + etype;
                    }
                }

                return type;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
