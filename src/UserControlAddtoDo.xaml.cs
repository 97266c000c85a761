using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Compression;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for UserControlAddToDo.xaml
    /// </summary>
    public partial class UserControlAddToDo : UserControl
    {
        /// <summary>
        /// Signature of the response event: result is true after a saved item and false after
        /// Clear.
        /// </summary>
        public delegate void PopupResponse(bool result);

        public event PopupResponse response;
        private string folder;


        public UserControlAddToDo()
        {
            InitializeComponent();
        }

        public void SetFolder(string _folder)
        {
            // Emptying the box here keeps text from an earlier use from carrying over to the new
            // folder.
            folder = _folder;
            ToDoText.Text = "";
            ToDoText.Focus();
        }

        public void SetFocus()
        {
            ToDoText.Focus();
        }

        public string ToDoFileName { get; set; }
        private void btnAdd2DoOK_Click(object sender, RoutedEventArgs e)
        {
          
            Add2DoEnterPressed();
        }

        private void btnAdd2DoClear_Click(object sender, RoutedEventArgs e)
        {
           
            ToDoText.Text = "";
            ToDoText.Focus();
            // Raised only after the text is cleared, so the host sees an empty box when it handles
            // the false result.
            response(false);
        }

   

        private void btnAdd2DoText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter inserts a line break, Enter alone saves the memo
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops the TextBox from adding its own newline, so only
                // the Ctrl branch below inserts one.
                e.Handled = true;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // The break goes in at the caret, and the caret then stands just past it.
                    int caret = ToDoText.CaretIndex;
                    ToDoText.Text = ToDoText.Text.Insert(caret, Environment.NewLine);
                    // With the caret at 5 and a two-character newline, the caret ends up at 7.
                    ToDoText.CaretIndex = caret + Environment.NewLine.Length;
                }
                else
                {
                    Add2DoEnterPressed();
                }
            }
        }

        private void Add2DoEnterPressed()
        {
            bool deletenewcreated = false;

            cToDo ndo = new cToDo();
            // Empty text only shows a warning, and neither a file nor a response event follows;
            // text made only of spaces passes this check.
            if (ToDoText.Text == "")
            {
                // show empty warning
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ToDoEmpty"));
            }
            else
            {
                // generate a file

                string ret = ndo.Create2Do(folder, ToDoText.Text, ToDoFileName);

                bool success;
                // Create2Do signals success with the exact string "OK", and ret is shown as the
                // message detail in both cases.
                if (ret == "OK")
                    success = true;
                else
                    success = false;
                if (deletenewcreated)
                    MyEventAggregator.TwoMessages(success, (string)Application.Current.FindResource("MSG_T_ToDoFailedToDeleteNewCreated"), ret);
                else
                    MyEventAggregator.TwoMessages(success, (string)Application.Current.FindResource("MSG_T_ToDoCreated"), ret);
                // On failure the text stays in the box for a retry, and the host is not notified.
                if (success)
                {
                    ToDoText.Text = "";
                    response(true);
                }
                
            }
        }
    }
}
