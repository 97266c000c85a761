using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders alphabetically only. Files are moved at the bottom of the list.
    /// </summary>  
    public class NaturalStringComparerFoldersaNameOnly : IComparer
    {
        /// <summary>
        /// No modifier exists, so both constructors produce the same ascending comparer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFoldersaNameOnly() : this(false) { }

        /// <param name="descending">
        /// Not used; the order is always ascending.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFoldersaNameOnly(bool descending)
        {

        }

        /// <summary>
        /// Compare two folders by natural name order; files are not ordered among themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            bool isFolderA = false;
            bool isFolderB = false;
            string aName = string.Empty;
            string bName = string.Empty;
            // Dates are declared but never read; only folder names take part.
            DateTime aDate = new DateTime();
            DateTime bDate = new DateTime();

            // if A and B are folders we sort them alphabetically
            if (a is FolderData && b is FolderData)
            {
                aName = (a as FolderData).FolderName;
                bName = (b as FolderData).FolderName;

                // Natural order, so a name with 2 comes before one with 10.
                return SafeNativeMethods.StrCmpLogicalW(aName, bName);
            }

            // folders go before files
            else if (a is FolderData || b is FolderData)
                return a is FolderData ? -1 : 1;

            // files keep their order
            else
                return 0;
        }
    }
    
}
