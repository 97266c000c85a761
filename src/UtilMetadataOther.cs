/*
 * Reads shell column values for files whose type carries extra metadata and packs them into a
 * cMetadataOther. isMetadataSupported tells callers which types are handled, and GetMeta fills
 * Left from one or two shell columns depending on the type.
 */
using System;
using Melratra.Properties;
using Path = System.IO.Path;
using Jam.Shell;
using System.Runtime.CompilerServices;

namespace Melratra
{
    static class UtilMetadataOther
    {
        private static string[] MetadataSuportedFormatsArray;
        
        static UtilMetadataOther()
        {
            MetadataSuportedFormatsArray = new string[]{"exe", "lnk"};
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isMetadataSupported(string FileType)
        {
            // The match is exact and case-sensitive, so "exe" is supported but "EXE" is not.
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
            {
                return true;
            }
            else { return false; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static cMetadataOther GetMeta(string mypath, string filetype)
        {
            cMetadataOther cMetadata = new cMetadataOther();
            cMetadata.Left = "";
            cMetadata.Right = "";

            try
            {
                using (var sb = new ShellBrowser(mypath))
                {

                    // Types other than exe and lnk yield empty Left and Right; Right stays empty
                    // on every successful return.
                    if (filetype == "exe")
                    {
                        string myresult1 = sb.GetColumnText(new SHCOLUMNID(new Guid(0x0CEF7D53, 0xFA64, 0x11D1, 0xA2, 0x03, 0x00, 0x00, 0xF8, 0x1F, 0xED, 0xEE), 07), false);
                        string myresult2 = sb.GetColumnText(new SHCOLUMNID(new Guid(0x0CEF7D53, 0xFA64, 0x11D1, 0xA2, 0x03, 0x00, 0x00, 0xF8, 0x1F, 0xED, 0xEE), 04), false);
                        // The two column texts are joined with one space, which remains even when
                        // both are empty.
                        cMetadata.Left = myresult1 + " " + myresult2;
                    }
                    else if (filetype == "lnk")
                    {
                        string myresult1 = sb.GetColumnText(new SHCOLUMNID(new Guid(0xB9B4B3FC, 0x2B51, 0x4A42, 0xB5, 0xD8, 0x32, 0x41, 0x46, 0xAF, 0xCF, 0x25), 02), false);
                        cMetadata.Left = myresult1;
                    }
                    
                    
                }
            }
            catch
            {
                // Any failure to open the path or read a column returns null rather than a partial
                // result.
                return null;
            }

            return cMetadata;

        }
    }
}
