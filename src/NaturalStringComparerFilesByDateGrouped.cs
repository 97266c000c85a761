using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders by name first and then files by date
    /// </summary>  
    public class NaturalStringComparerFilesByDateGrouped : IComparer
    {
        /// <summary>
        /// Either 1 or -1; applied only to file dates.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGrouped() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGrouped(bool descending)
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
            // Files leave the name empty and folders leave the date at its default; each value is
            // read only for the kind that filled it.
            DateTime aDate = new DateTime();
            DateTime bDate = new DateTime();

            if (a is FileData)
            {
                aDate = (a as FileData).FileDate;
            }
            else
            {
                // Anything that is not FileData is treated as a folder, so a non-folder, non-file
                // item fails at the FolderName read.
                isFolderA = true;
                aName = (a as FolderData).FolderName;
            }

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
                // Folder names are not multiplied by the modifier, so folders stay ascending by
                // name in both directions.
                int num = SafeNativeMethods.StrCmpLogicalW(aName, bName);
                return num;
            }

            // folders always go before files
            else if (isFolderA || isFolderB)
                return isFolderA ? -1 : 1;

            // sort A and B by date
            else
                return DateTime.Compare(aDate, bDate) * modifier;
        }
    }

    
}
