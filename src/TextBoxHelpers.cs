/*
 * Restricts typing in a WPF TextBox to numbers through an attached bool property, IsNumeric.
 * Setting it on a TextBox runs the change callback, which hooks three static preview handlers, and
 * clearing it unhooks them. Typed text whose first character is not a Unicode number is rejected,
 * the Space key is swallowed, and releasing Tab selects the box's whole text. A helper also
 * returns the top-left corner of the working area of the screen under the mouse cursor.
 */
using System;
using System.Runtime.CompilerServices;

namespace Melratra
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class TextBoxHelpers : DependencyObject
    {
        public static readonly DependencyProperty IsNumericProperty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TextBoxHelpers() {
            string name = "IsNumeric";
            Type propertyType = typeof(bool);
            Type ownerType = typeof(TextBoxHelpers);
            object defaultValue = false;
            PropertyChangedCallback callback = new PropertyChangedCallback(OnIsNumericChanged);
            // The property is registered as attached with default false, so any DependencyObject
            // can carry it, but only TextBox targets react.
            IsNumericProperty = DependencyProperty.RegisterAttached(name, propertyType, ownerType, new PropertyMetadata(defaultValue, callback));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnIsNumericChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = s as TextBox;
            if (box != null)
            {
                // Handlers are removed only on a true-to-false change. The callback runs only when
                // the value actually changes, so setting true twice does not attach the handlers
                // twice.
                if (((bool) e.OldValue) && !((bool) e.NewValue))
                {
                    box.PreviewTextInput -= new TextCompositionEventHandler(TextBoxHelpers.targetTextbox_PreviewTextInput);
                    box.PreviewKeyDown -= new KeyEventHandler(TextBoxHelpers.targetTextbox_PreviewKeyDown);
                    box.PreviewKeyUp -= new KeyEventHandler(TextBoxHelpers.targetTextbox_PreviewKeyUp);
                }
                if ((bool) e.NewValue)
                {
                    box.PreviewTextInput += new TextCompositionEventHandler(TextBoxHelpers.targetTextbox_PreviewTextInput);
                    box.PreviewKeyDown += new KeyEventHandler(TextBoxHelpers.targetTextbox_PreviewKeyDown);
                    box.PreviewKeyUp += new KeyEventHandler(TextBoxHelpers.targetTextbox_PreviewKeyUp);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsNumeric(DependencyObject obj) => 
            ((bool) obj.GetValue(IsNumericProperty));

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static System.Windows.Point GetWorkarea0()
        {
            System.Drawing.Point position = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(position);
            return new System.Windows.Point((double) screen.WorkingArea.Left, (double) screen.WorkingArea.Top);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsNumeric(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNumericProperty, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void targetTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a TextBox does not pass it through PreviewTextInput.
            e.Handled = e.Key == Key.Space;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void targetTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key-up goes to the element that has focus after Tab moves it, so the box just tabbed
            // into gets its text selected.
            if (e.Key == Key.Tab)
            {
                TextBox textBox = (TextBox) sender;
                if (textBox == null)
                {
                    return;
                }
                textBox.SelectAll();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void targetTextbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is checked.
            char text = e.Text.ToString()[0];
            // char.IsNumber accepts any Unicode number character, such as '5' or '½', not only
            // ASCII digits.
            e.Handled = !char.IsNumber(text);
        }
    }
}
