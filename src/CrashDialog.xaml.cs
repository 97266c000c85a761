/*
 * Shows a crash dialog where the user can type a response. When its Closing handler runs, the
 * report and exception text stored by AddReport and AddException are joined and passed with that
 * response to cLog.SendReport.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melratra {
    /// <summary>
    /// Interaction logic for CrashDialog.xaml
    /// </summary>
    public partial class CrashDialog : Window {
        /// <summary>
        /// Empty until AddReport is called, and each call replaces the previous value rather than
        /// appending to it.
        /// </summary>
        private string report;
        private string exception;
        public CrashDialog() {
            report = "";
            exception = "";
            InitializeComponent();
        }

        public string ResponseText {
            get { return ResponseTextBox.Text; }
            set { ResponseTextBox.Text = value; }
        }
        public void AddReport(string s) {
            report = s;
        }
        public void AddException(string s) {
            exception = s;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            cLog.SendReport(ResponseText, report + exception, "CRASH REPORT");
        }
    }
}
