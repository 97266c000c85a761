using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order files and folders together by name, without grouping the folders first
    /// </summary>
    public class NaturalStringComparerFilesByName : IComparer
    {
        /// <summary>
        /// Either 1 or -1; reverses the name order of files and folders alike.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByName() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesByName(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        /// <summary>
        /// Compare two objects by natural name order; equal names are ordered by type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            string aName;
            string bName;
            // Folders have no type, so a folder comes before a file of the same name.
            string aType = string.Empty;
            string bType = string.Empty;

            // take the name of A (files without their extension)
            if (a is FileData)
            {
                aName = (a as FileData).FileName;
                aType = (a as FileData).FileType;
            }
            else
                aName = (a as FolderData).FolderName;

            // take the name of B
            if (b is FileData)
            {
                bName = (b as FileData).FileName;
                bType = (b as FileData).FileType;
            }
            else
                bName = (b as FolderData).FolderName;

            int num = SafeNativeMethods.StrCmpLogicalW(aName ?? "", bName ?? "");

            // same names: "report.doc" before "report.txt"
            if (num == 0)
                num = SafeNativeMethods.StrCmpLogicalW(aType ?? "", bType ?? "");

            return num * modifier;
        }
    }
    
}
