/*
 * Holds three static flags, shared process-wide, marking animation, listing or scrolling as under
 * way.
 */
using System.Runtime.CompilerServices;

namespace Melratra
{
    class Blockers
    {
        public static bool AnimationInProgress;
        public static bool ListingInProgress;
        public static bool ScrollingInProgress;

        public Blockers()
        {
        }
    }
}
