using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders first and then files, both by date
    /// </summary>  
    public class NaturalStringComparerFilesByDateGrouped2 : IComparer
    {
        /// <summary>
        /// Either 1 or -1; here it reverses both folder dates and file dates, but never the
        /// folder-before-file rule.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGrouped2() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByDateGrouped2(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two objects by date, keeping folders before files.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            bool isFolderA = false;
            bool isFolderB = false;
            string aName = string.Empty;
            string bName = string.Empty;
            DateTime aDate = new DateTime();
            DateTime bDate = new DateTime();

            // take the date of A
            if (a is FileData)
            {
                aDate = (a as FileData).FileDate;
            }
            else
            {
                isFolderA = true;
                // Folders are read by FileDate here rather than by name.
                aDate = (a as FolderData).FileDate;
            }

            // take the date of B
            if (b is FileData)
            {
                bDate = (b as FileData).FileDate;
            }
            else
            {
                isFolderB = true;
                bDate = (b as FolderData).FileDate;
            }

            // if A and B are folders we sort them by date
            if (isFolderA && isFolderB)
            {
                // Unlike the other grouped comparers, folders follow the sort direction as well.
                return DateTime.Compare(aDate, bDate) * modifier;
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
