using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order folders alphabetically and then files also alphabetically but don't group them. They should be in the right order already
    /// </summary>
    public class NaturalStringComparerFolders : IComparer
    {
        /// <summary>
        /// Either 1 or -1; reverses folder name order only.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFolders() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFolders(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two folders by natural name order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            // Two folders compare by name; a folder goes before anything else, and two other
            // items keep their order.
            if (a is FolderData && b is FolderData)
            {
                FolderData fileA = (FolderData)a;
                FolderData fileB = (FolderData)b;
                // A null A is ordered first.
                if (fileA == null)
                    return -1;

                try
                {
                    // Null names compare as empty strings; any failure during the comparison
                    // places A first.
                    return SafeNativeMethods.StrCmpLogicalW(fileA.FolderName ?? "", fileB.FolderName ?? "") * modifier;
                }
                catch
                {
                    return -1;
                }
            }

            else if (a is FolderData)
                return -1;
            else if (b is FolderData)
                return 1;
            else
                return 0;
        }
    }
    
}
