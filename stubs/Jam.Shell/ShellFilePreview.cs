// Stands in for Jam.Shell's ShellFilePreview (not served by any registry here). The real control
// hosts the Windows preview handler registered for a file type, a host program of its own; this
// plain control keeps the path it is given and loads no preview, so LoadPreview is never raised.
using System;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class LoadPreviewEventArgs : EventArgs
    {
    }

    public class ShellFilePreview : Control
    {
        private string path = "";

        public event EventHandler<LoadPreviewEventArgs> LoadPreview;

        /// <summary>
        /// The file to preview; "" when none.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value ?? ""; }
        }

        public void Clear()
        {
            path = "";
        }
    }
}
