/*
 * Sorts folder entries by their date, oldest first, or newest first when built with descending, by
 * flipping the sign of DateTime.Compare with a stored factor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Compares two folders by date. This is intended only for folders 
    /// </summary>
    public class NaturalStringComparerFoldersByDate : IComparer
    {
        /// <summary>
        /// Either 1 or -1, fixed at construction; multiplying by it reverses the order without
        /// changing ties.
        /// </summary>
        private readonly int modifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFoldersByDate() : this(false) { }

        /// <param name="descending">
        /// If true, compare in reversed order.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalStringComparerFoldersByDate(bool descending)
        {
            modifier = 1;
            if (descending)
                modifier = -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object a, object b)
        {
            DateTime aDate = new DateTime();
            DateTime bDate = new DateTime();

            // Both arguments must be FolderData instances.
            aDate = (a as FolderData).FileDate;

            bDate = (b as FolderData).FileDate;

            // If a is earlier than b, DateTime.Compare is negative; with descending it becomes
            // positive, so a sorts after b.
            return DateTime.Compare(aDate, bDate) * modifier;
        }
    }
    
}
