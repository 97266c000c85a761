using System;
using System.ComponentModel;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// A window of its own for the preview: the main window puts its preview control into
    /// PreviewControlHolder. Closing it only hides it and tells the owner through
    /// ClosingResponse; Terminate closes it for good when the program ends.
    /// </summary>
    public partial class WindowPreview : Window
    {
        /// <summary>
        /// Raised with true when the user closes the window; the window is hidden, not closed.
        /// </summary>
        public event Action<bool> ClosingResponse;

        private bool terminating;

        public WindowPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window for good, so it does not keep the program alive.
        /// </summary>
        public void Terminate()
        {
            terminating = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (terminating) return;

            e.Cancel = true;
            Hide();
            ClosingResponse?.Invoke(true);
        }
    }
}
