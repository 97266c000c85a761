/*
 * Treats two objects as equal when both are FileData or both are FolderData and their FullPath
 * strings match, ignoring case under the invariant culture. GetHashCode hashes that same
 * case-insensitive path, so equal items fall into the same bucket of a hash-based set or
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Melratra
{
    class FFComparer : IEqualityComparer<object>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(object x, object y)
        {
            if (x is FileData && y is FileData)
            {
                if ((x as FileData).FullPath.Equals((y as FileData).FullPath, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            if (x is FolderData && y is FolderData)
            {
                if ((x as FolderData).FullPath.Equals((y as FolderData).FullPath, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            // Any other pair compares unequal, including a file and a folder at the same path.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object o)
        {
            if (ReferenceEquals(o, null))
                return 0;

            // Files and folders hash by their path ignoring case, as Equals compares them.
            string path = (o as FileData)?.FullPath ?? (o as FolderData)?.FullPath;
            // Objects that are neither kind fall back to their own hash code.
            var hashCode = path == null ? o.GetHashCode() : StringComparer.InvariantCultureIgnoreCase.GetHashCode(path);
            return hashCode;
        }
    }
}
