using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Asks for one line of text. ShowDialog returns true when the text is confirmed with OK or
    /// Enter; Cancel, Escape or closing the window return false and leave ResponseText as it was
    /// typed.
    /// </summary>
    public partial class WindowTextInput : Window
    {
        public WindowTextInput(string prompt, string initial)
        {
            InitializeComponent();

            PromptText.Text = prompt;
            ResponseTextBox.Text = initial;
            // The initial text is selected, so typing replaces it.
            ResponseTextBox.SelectAll();
        }

        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
