/*
 * Routes window-level events to child controls: message events go to the message list, and saved
 * settings trigger a fresh drive listing. Watcher changes flush buffered file-system updates into
 * the visible panels. The static constructor registers two path-binding dependency properties,
 * each with its own change callback.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reactive.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Control = System.Windows.Controls.Control;
using DataObject = System.Windows.DataObject;
using DragEventArgs = System.Windows.DragEventArgs;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.Windows.Shapes.Path;

namespace Melratra
{
    public partial class MainWindow : System.Windows.Window
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void BroadMessage(MessageEvent se) => myMessageControl.Add(se);





    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void mSettings_SettingsSaved() {
            // Relists drives so that the drive list reflects the settings that were just saved.
            myDrivesControl.ListDrives();
        }



        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void mWatcher_Changed() {
            myFFControl1.FSWBufferFlush();
            // The second panel is flushed only while the saved setting marks it visible.
            if (Melratra.Properties.Settings.Default.SecondPanelVisible)
                myFFControl2.FSWBufferFlush();
            // The radar flushes on every third call only, while it is enabled and visible: counts
            // 0, 3 and 6 pass, and 1, 2, 4 and 5 are skipped.
            if (Melratra.Properties.Settings.Default.RadarEnabled && RadarFlushCount % 3 == 0 && WatcherControl.IsVisible == true)
                WatcherControl.FSWBufferFlush();
            // The counter rises after the check, so the first call with count 0 flushes.
            RadarFlushCount++;


        }





    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void ColumnHolder1_RefreshColumns(object sender, EventArgs e) { ColumnHolder1.Height = 24; myColumnUserControl1.ColumnPathMode = true; }





    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
static MainWindow()
        {
            EmptyDelegate = (() => { });


            //DEPENDENCY PROPERTIES FOR BINDING PATH AND FILTER TO ALL FOLDER FILES.
            mPathBinderProperty1 = DependencyProperty.Register("mPathBinder1", typeof(Tuple<string, string>), typeof(MainWindow), new PropertyMetadata(OnPathChanged1));
            // Both properties hold a Tuple of two strings, and each has its own change callback.
            mPathBinderProperty2 = DependencyProperty.Register("mPathBinder2", typeof(Tuple<string, string>), typeof(MainWindow), new PropertyMetadata(OnPathChanged2));

        }
    }
}
