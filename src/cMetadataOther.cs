/*
 * Holds the two strings shown by MetadataOtherBlock, Left and Right, as plain properties with no
 * checks.
 */
using System.Runtime.CompilerServices;

namespace Melratra
{
    public class cMetadataOther
    {
        /// <summary>
        /// Both start as null; GetMeta sets them to empty strings first, and the renderer draws a
        /// null as empty text.
        /// </summary>
        private string mLeft;

        private string mRight;

        public string Left
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLeft;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mLeft = value;
            }
        }

        public string Right
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mRight;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mRight = value;
            }
        }
    }
}
