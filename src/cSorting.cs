/*
 * Holds a sort key name and a sort direction together as one mutable object; the constructor
 * stores both values as given, without validating them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public class cSorting
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public cSorting(string sortby, ListSortDirection sortdir)
        {
            SortBy = sortby;
            SortDirection = sortdir;
        }

        public string SortBy { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public ListSortDirection SortDirection { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
