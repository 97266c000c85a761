using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders by name first and then files by name
    /// </summary>
    public class NaturalStringComparerFilesByNameGrouped : IComparer
    {
        /// <summary>
        /// Either 1 or -1; reverses the name order of folders and of files, but never the
        /// folder-before-file rule.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByNameGrouped() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByNameGrouped(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two objects, folders before files, each by natural name order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            bool isFolderA = a is FolderData;
            bool isFolderB = b is FolderData;

            // if A and B are folders we sort them alphabetically
            if (isFolderA && isFolderB)
            {
                // The names are the sort key here, so folders follow the sort direction too.
                return SafeNativeMethods.StrCmpLogicalW((a as FolderData).FolderName ?? "", (b as FolderData).FolderName ?? "") * modifier;
            }

            // folders always go before files
            else if (isFolderA || isFolderB)
                return isFolderA ? -1 : 1;

            // sort A and B by name, and equal names by type
            else
            {
                FileData fileA = (FileData)a;
                FileData fileB = (FileData)b;

                int num = SafeNativeMethods.StrCmpLogicalW(fileA.FileName ?? "", fileB.FileName ?? "");
                if (num == 0)
                    num = SafeNativeMethods.StrCmpLogicalW(fileA.FileType ?? "", fileB.FileType ?? "");

                return num * modifier;
            }
        }
    }
    
}
