/*
 * Text box that moves the caret to the start or the end of its text when a mouse press lands on a
 * Border tagged "L" or "R" inside its visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	public class TextBox2 : TextBox
	{
		#region constructors

		public TextBox2()
				: base()
		{
			// Passing true makes the handler run even for presses the TextBox has already marked
			// handled.
			AddHandler(MouseDownEvent, new MouseButtonEventHandler(this.ClickSS), true);
		}

		public void ClickSS(object sender, EventArgs e)
		{
			MouseButtonEventArgs realEvent = (MouseButtonEventArgs)e;
			if (realEvent.OriginalSource is System.Windows.Controls.Border)
			{
				System.Windows.Controls.Border b = realEvent.OriginalSource as System.Windows.Controls.Border;
				if (b.Tag == null)
					return;

				if (b.Tag.ToString().Equals("L"))
					CaretIndex = 0;
				else if (b.Tag.ToString().Equals("R"))
					CaretIndex = this.Text.Length;
			}
		}
	}			
		#endregion
}
