/*
 * Collects feedback text in a modal window sized in height to its content, with the text box
 * focused on open. Callers read ResponseText after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melratra {
    /// <summary>
    /// Interaction logic for WindowFeedback.xaml
    /// </summary>
    public partial class WindowFeedback : Window {
        public WindowFeedback() {
            InitializeComponent();
            SizeToContent = System.Windows.SizeToContent.Height;
            FeedbackTextBox.Focus();
        }

        public string ResponseText {
            get { return FeedbackTextBox.Text; }
            set { FeedbackTextBox.Text = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // Empty text stays empty so callers can skip sending. Otherwise, for example, "Bug"
            // becomes "Bug", a newline, then the saved EMail setting. Setting DialogResult closes
            // the dialog.
            if (ResponseText != string.Empty) ResponseText = ResponseText + "\n" + Melratra.Properties.Settings.Default.EMail;
            this.DialogResult = true;
        }

    }
}
