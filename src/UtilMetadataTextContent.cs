/*
 * Returns true only when the given file type appears in MainWindow.MetaTextExtensions, matched by
 * that collection's equality rules.
 */
using System;
using System.Linq;
using System.Windows;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    static class UtilMetadataTextContent
    {
        public static bool isMetadataSupported(string FileType)
        {
            if (MainWindow.MetaTextExtensions.Contains(FileType))
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
