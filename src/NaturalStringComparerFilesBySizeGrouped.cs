using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders by name first and then files by size
    /// </summary>
    public class NaturalStringComparerFilesBySizeGrouped : IComparer
    {
        /// <summary>
        /// Either 1 or -1; multiplying a comparison result by it flips ascending into descending
        /// without touching the folder-before-file rule.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesBySizeGrouped() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesBySizeGrouped(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two objects, folders by natural name order and files by size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            bool isFolderA = a is FolderData;
            bool isFolderB = b is FolderData;

            // if A and B are folders we sort them alphabetically
            if (isFolderA && isFolderB)
            {
                // Folder names are never multiplied by the modifier, so folders stay in ascending
                // name order even when files are sorted descending.
                return SafeNativeMethods.StrCmpLogicalW((a as FolderData).FolderName, (b as FolderData).FolderName);
            }

            // folders always go before files
            else if (isFolderA || isFolderB)
                return isFolderA ? -1 : 1;

            // sort A and B by size
            else
                return (a as FileData).FileSize.CompareTo((b as FileData).FileSize) * modifier;
        }
    }
    
}
