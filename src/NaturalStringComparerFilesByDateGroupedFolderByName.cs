using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order files by dates and folders alphabetically
    /// </summary>  
    public class NaturalStringComparerFilesByDateGroupedFolderByName : IComparer
    {
        /// <summary>
        /// Either 1 or -1; applied only to file dates, not to folder names or the
        /// folder-before-file rule.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGroupedFolderByName() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGroupedFolderByName(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two objects, folders by natural name order and files by date.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            bool isFolderA = false;
            bool isFolderB = false;
            string aName = string.Empty;
            string bName = string.Empty;
            // Only the value matching each item's kind is read: the date for files, the name for
            // folders.
            DateTime aDate = new DateTime();
            DateTime bDate = new DateTime();

            // take the date of a file or the name of a folder
            if (a is FileData)
            {
                aDate = (a as FileData).FileDate;
            }
            else
            {
                // Any item that is not FileData is cast as a folder; a different type fails at the
                // FolderName read.
                isFolderA = true;
                aName = (a as FolderData).FolderName;
            }

            // take the date of a file or the name of a folder
            if (b is FileData)
            {
                bDate = (b as FileData).FileDate;
            }
            else
            {
                isFolderB = true;
                bName = (b as FolderData).FolderName;
            }

            // if A and B are folders we sort them alphabetically
            if (isFolderA && isFolderB)
            {
                // Ascending natural name order regardless of the modifier.
                int num = SafeNativeMethods.StrCmpLogicalW(aName, bName);
                return num;
            }

            // if A is a folder first
            else if (isFolderA && !isFolderB)
                return -1;

            // if B is a folder first
            else if (!isFolderA && isFolderB)
                return 1;

            // sort A and B by date
            else
                return DateTime.Compare(aDate, bDate) * modifier;
        }
    }
}
