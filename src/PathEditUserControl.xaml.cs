/*
 * Holds a path as a dependency property and lets the user edit it in place through a text box that
 * appears only while editing. A button click or a call to Edit fills and shows the box. Return
 * validates and normalizes the text before storing it. Escape or loss of focus hides the box and
 * leaves the stored path unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	public partial class PathEditUserControl : UserControl
	{
		/// <summary>
		/// Registered in the static constructor under the name mPath, with a change callback.
		/// </summary>
		public static readonly DependencyProperty mPathProperty;

		public Tuple<string, string> mPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (Tuple<string, string>)GetValue(mPathProperty);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetValue(mPathProperty, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			PathEditUserControl pathEditUserControl = (PathEditUserControl)o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PathEditUserControl()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ColumnHolderEditBtn_Click(object sender, RoutedEventArgs e)
		{
			Edit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Edit()
		{
			// The editor starts from Item1 while the button shows Item2; mPath is bound to the
			// columns' path.
			ColumnHolderPathTextBox.Text = mPath.Item1;
			ColumnHolderPathTextBox.Visibility = Visibility.Visible;
			// Selecting all the text lets the first keystroke replace the old path. Edit needs
			// mPath to hold a value before it runs.
			ColumnHolderPathTextBox.SelectAll();
			ColumnHolderPathTextBox.Focus();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ColumnHolderPathTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// When the check fails, the box stays visible with the typed text so the user can
				// correct it.
				if (!cHelperFiles.Check(ColumnHolderPathTextBox.Text))
				{
					return;
				}
				string path = cHelperFiles.CleanPath(ColumnHolderPathTextBox.Text);
				path = cHelperFiles.TranslateEnvironmentPath(path);
				Tuple<string, string> mPath = cHelperFiles.ConvertPathToTupple(path);
				// Assigning through the setter stores the value in mPathProperty and raises
				// OnPathChanged.
				this.mPath = mPath;
				ColumnHolderPathTextBox.Visibility = Visibility.Collapsed;
			}
			else if (e.Key == Key.Escape)
			{
				ColumnHolderPathTextBox.Visibility = Visibility.Collapsed;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ColumnHolderPathTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Hides the box without committing, so clicking away discards the edit just as Escape
			// does.
			ColumnHolderPathTextBox.Visibility = Visibility.Collapsed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PathEditUserControl()
		{
			mPathProperty = DependencyProperty.Register("mPath", typeof(Tuple<string, string>), typeof(PathEditUserControl), new PropertyMetadata(OnPathChanged));
		}
	}
}
