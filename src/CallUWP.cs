/*
 * Declares the COM interface IInitializeWithWindow inside an otherwise empty class, so that a
 * native window handle can be handed to a COM object obtained elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using Alphaleonis.Win32.Filesystem;
using System.Management;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Melratra
{
    class CallUWP
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallUWP()
        {
        }
        /// <summary>
        /// The GUID and the IUnknown-based layout must match the native interface, or casting a COM
        /// object to this type fails.
        /// </summary>
        [ComImport, Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1"),
            InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }
    }
}
