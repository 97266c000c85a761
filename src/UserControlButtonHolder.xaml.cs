/*
 * Shows one button in stackpanel for each (label, action) pair given to Init. When a button is
 * clicked, it raises response with true and that button's action string. The label is shown in a
 * TextBlock, and the action is stored in the button's Tag. ResetSubscriptions removes every
 * handler so the host can subscribe again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melratra
{
    public partial class UserControlButtonHolder : System.Windows.Controls.UserControl
    {
        List<Button> ButtonList;
        /// <summary>
        /// action is the Tag string of the clicked button, which is Item2 of its pair.
        /// </summary>
        public delegate void PopupResponse(bool result,string action);
        public event PopupResponse response;

        public UserControlButtonHolder()
        {
            ButtonList = new List<Button>();
            InitializeComponent();
        }


        public void Init(List<Tuple<string, string>> buttons)
        {
            // Clearing first makes each Init replace the earlier buttons, and an empty list leaves
            // the panel empty.
            stackpanel.Children.Clear();


            if (buttons.Count == 0)
                return;


            foreach (Tuple<string, string> tup in buttons)
            {
                TextBlock tb = new TextBlock();
                tb.Text = tup.Item1;
                Button b = new Button();
                b.Margin = new Thickness(2);
                // Non-focusable buttons leave keyboard focus where it was when they are clicked.
                b.Focusable = false;
                b.Content = tb;
                // The Tag holds the action for ButtonClickHandler to read back.
                b.Tag = tup.Item2;

                stackpanel.Children.Add(b);
            }
           
        }


 
        private void ButtonClickHandler(object sender, RoutedEventArgs e)
        {

            // get the source of the event handled by this method.
            FrameworkElement feSource = e.Source as FrameworkElement;

            // e.Source is cast straight to Button, so this relies on the event coming from one of
            // the buttons built in Init.
            Button b = (Button)feSource;
            response(true,b.Tag.ToString());

     
        }





        public void ResetSubscriptions()
        {
            // Setting the event to null drops all subscribers in one step.
            response = null;
        }

    }
}
