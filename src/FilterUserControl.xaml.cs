/*
 * Defines a WPF user control whose constructor only loads its markup-defined content, and an
 * event-argument class carrying a message, a panel number, a refresh flag and a path. The two
 * types share no state, and the argument class is a plain holder whose properties read and write
 * their backing fields directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Melratra
{
    public partial class FilterUserControl : UserControl
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining this constructor into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FilterUserControl()
        {
	        // InitializeComponent builds the content declared in the paired XAML and must run
	        // before any named element is used.
	        InitializeComponent();
        }
    }

    /// <summary>
    /// No setter validates input, so null strings and any int value pass through unchanged.
    /// </summary>
    public class FolderListBoxEventArgs : EventArgs
    {
        private string _message;
        public string Message
        {
	        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => this._message;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => this._message = value;
        }

        private int _panel;
        public int Panel
        {
	        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => this._panel;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => this._panel = value;
        }

        private bool _refresh;
        public bool Refresh
        {
	        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => this._refresh;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => this._refresh = value;
        }

        private string _path;
        public string Path
        {
	        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => this._path;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => this._path = value;
        }

        /// <summary>
        /// Leaves Message and Path null, Panel 0 and Refresh false until the setters are called.
        /// </summary>
        public FolderListBoxEventArgs()
        {
        }
    }
}
