using System.Collections;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// Order files by TYPE and then by name
    /// </summary>
    public class NaturalStringComparerFilesType : IComparer
    {
        /// <summary>
        /// Either 1 or -1; applied only to the type comparison, never to the name comparison.
        /// </summary>
        private readonly int modifier;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesType() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFilesType(bool descending)
        {
            modifier = 1;
            if(descending)
                modifier = -1;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            string x;
            string y;
            string x2;
            string y2;

            // cast this to a FileData object
            if (a is FileData)
            {
                FileData filej = (FileData)a;

                // get the type of this item
                x = filej.FileType;

                // get the name of this item
                x2 = filej.FileName;
            }

            // if this is a folder instead give it the type 0 and extract its name
            else
            {
                // Folders get the type "0", so natural comparison against a file type string
                // usually places them ahead of files, and the modifier places them after files
                // when descending.
                x = "0";
                x2 = (a as FolderData).FolderName;
            }
                
            // cast this to a FileData object
            if (b is FileData)
            {
                FileData filej = (FileData)b;

                // get the type of this item
                y = filej.FileType;

                // get the name of this item
                y2 = filej.FileName;
            }

            // if this is a folder instead give it the type 0 and extract its name
            else
            {
                y = "0";
                y2 = (b as FolderData).FolderName;
            }

            // if the types are different
            if (x != y)
                return SafeNativeMethods.StrCmpLogicalW(x, y) * modifier;

            // we just compare the names 
            else
                return SafeNativeMethods.StrCmpLogicalW(x2 ?? "", y2 ?? "");
        }
    }
    
}
