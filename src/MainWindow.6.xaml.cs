/*
 * Part of the main window that handles toolbar and splitter events. The network buttons read the
 * Ctrl key, ask for a computer name in a text dialog, and either set a path on one of two panes
 * through mPathBinder1/mPathBinder2 or call LoginAndListShares on the matching control. The mount
 * button runs net.exe to map a share to a drive letter. Splitter handlers cap sizes while a drag
 * starts and write the final sizes into Properties.Settings.Default. The layout buttons apply a
 * LayoutModes value and store it as an int.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// The settings keep these members as integers in declaration order (OC 0, SINGLE 1, DUAL
        /// 2, VERTICAL 3), so reordering them changes what stored values mean.
        /// </summary>
        enum LayoutModes
        {
            OC,
            SINGLE,
            DUAL,
            VERTICAL
        }

        private void MyTaskmasterControl_SizeChanged( object sender , SizeChangedEventArgs e )
        {
            var rot = new RotateTransform();
            // A height of 40 or less turns the close button upside down; anything taller shows it
            // upright.
            if ( e.NewSize.Height > 40 )
                rot.Angle = 0;
            else
                rot.Angle = 180;
            TaskmasterCloseBtn.RenderTransform = rot;
        }

        private void NetworkOpenBtn_Click( object sender , RoutedEventArgs e )
        {
            // Ctrl is read at click time, before the dialog opens, so holding Ctrl when clicking
            // sends the result to the second pane.
            bool targetingside2 = Keyboard.Modifiers.HasFlag( ModifierKeys.Control );

            var mywindow = new WindowTextInput(
                ( string )Application.Current.FindResource( "TXT_OpenComputer" ) , "" );
            mywindow.Owner = Window.GetWindow( this );
            if ( mywindow.ShowDialog() == true )
            {
                var s = mywindow.ResponseText;

                // URL-style schemes are refused with a hint; a plain host or UNC text falls
                // through to the else branch.
                if ( s.Contains( "http:" ) || s.Contains( "https:" ) || s.Contains( "ftp:" ) )
                    MyEventAggregator.TwoMessages( false , "" ,
                        "http and ftp are not supported. Type \\\\hostname\\" );
                else if ( s.Contains( "smb:" ) )
                    MyEventAggregator.TwoMessages( false , "" , "Windows already uses smb. Type \\\\hostname\\" );
                else if ( s.Contains( "nfs:" ) )
                    MyEventAggregator.TwoMessages( false , "" , "Type \\\\hostname\\" );
                else
                {
                    // Adds the UNC prefix when it is missing, so "server\share" becomes
                    // "\\server\share"; input of two characters or fewer is left as typed.
                    if ( s.Length > 2 && !s.Substring( 0 , 2 ).Equals( "\\\\" ) )
                        s = "\\\\" + s;

                    // A new tuple with an empty second item is assigned to the chosen pane's path
                    // binder.
                    if ( targetingside2 )
                        mPathBinder2 = new Tuple<string, string>( s , "" );
                    else
                        mPathBinder1 = new Tuple<string, string>( s , "" );
                }
            }
        }

        private void NetworkOpenPromptBtn_Click( object sender , RoutedEventArgs e )
        {
            bool targetingside2 = Keyboard.Modifiers.HasFlag( ModifierKeys.Control );

            var mywindow = new WindowTextInput(
                ( string ) Application.Current.FindResource( "TXT_OpenComputer"  ) , "" );

            mywindow.Owner = Window.GetWindow( this );
            if ( mywindow.ShowDialog() == true )
            {
                var s = mywindow.ResponseText;
                // Same prefixing rule as the open button, but the text goes straight to
                // LoginAndListShares on the pane picked by Ctrl.
                if ( s.Length > 2 && !s.Substring(0,2).Equals("\\\\"))
                    s = "\\\\" + s;

                if ( targetingside2 )
                    myFFControl2.LoginAndListShares( s );
                else
                    myFFControl1.LoginAndListShares( s );
            }
        }

        private void NetworkMount_Click( object sender , RoutedEventArgs e )
        {
            string chosenLetter = string.Empty;

            var mywindow = new WindowTextInput( "Drive letter to mount(e.g. 'K')"   , "");
            mywindow.Owner = Window.GetWindow( this );
            if ( mywindow.ShowDialog() == true )
            {
                chosenLetter = mywindow.ResponseText;
            }
            else
                return;

            // Only a single letter passes, so "K" is accepted while "K:" is rejected because its
            // length is 2.
            if ( string.IsNullOrWhiteSpace( chosenLetter )  || chosenLetter.Length != 1 || !char.IsLetter( chosenLetter[ 0 ] ) )
            {
                MyEventAggregator.TwoMessages( false , "" , "Invalid drive letter" );
            }
            else
            {
                var mywindow2 = new WindowTextInput( "\\\\computername\\share" , "" );
                mywindow2.Owner = Window.GetWindow( this );
                if ( mywindow2.ShowDialog() == true )
                {
                    try
                    {
                        // Double quotes are removed because the share is wrapped in quotes in the
                        // argument string.
                        var share = ( mywindow2.ResponseText ?? string.Empty ).Replace( "\"" , "" );
                        Process p = new Process { };
                        ProcessStartInfo pi = new ProcessStartInfo();
                        pi.WindowStyle = ProcessWindowStyle.Hidden;
                        pi.FileName = "net.exe";
                        // For letter K and share \\host\docs the arguments are: use K:
                        // "\\host\docs".
                        pi.Arguments = "use " + chosenLetter + ": \"" + share + "\"";
                        p.StartInfo = pi;
                        // Process.Start returns without waiting, so only a failure to launch
                        // net.exe reaches the catch; errors from net use itself are not shown
                        // here.
                        Process.Start( pi );
                    }
                    catch ( Exception ex )
                    {
                        MyEventAggregator.TwoMessages( false , "" , ex.Message.ToString() );
                    }
                }
            }
        }

        private void GridSplitter_DragCompleted( object sender , System.Windows.Controls.Primitives.DragCompletedEventArgs e )
        {
            // Forces a layout pass so ActualHeight reflects where the drag ended.
            this.UpdateLayout();

            // Pins the row to its current pixel height so it keeps that height.
            HistoryPanelHeight.Height = new GridLength( HistoryPanelHeight.ActualHeight );

            Properties.Settings.Default.HistoryPanelHeight = HistoryPanelHeight.ActualHeight;

            // A panel dragged down to 10 pixels or less counts as hidden in the settings.
            if ( Properties.Settings.Default.HistoryPanelHeight > 10 )
                Properties.Settings.Default.ShowHistoryPanel = true;
            else
                Properties.Settings.Default.ShowHistoryPanel = false;
        }

        private void HistoryPanelGridSplitter_DragStarted( object sender , System.Windows.Controls.Primitives.DragStartedEventArgs e )
        {
            // Caps the history panel so the three side panels keep their height plus 200 pixels of
            // slack; if the holder is small the cap stops at zero.
            var cap = SidePanelHolderGrid.ActualHeight - SidePanel0.ActualHeight
                                                       - SidePanel1.ActualHeight
                                                       - SidePanel2.ActualHeight - 200;
            HistoryPanelHeight.MaxHeight = Math.Max(0, cap);
        }
        private void GridSplitterBetweenColumnsAndFiles_DragCompleted( object sender , System.Windows.Controls.Primitives.DragCompletedEventArgs e )
        {
            this.UpdateLayout();
            var w = BrowserColumn1Files.ActualWidth;
            BrowserColumn1Files.Width = new GridLength( w , GridUnitType.Pixel );
            // The clamp only affects the saved value; the column itself has already taken the
            // unclamped width. Widths outside 1 to 5000 are saved as 1.
            if ( w < 1 || w> 5000 )
                w = 1;

            Properties.Settings.Default.OCModeFilesColumnsDesiredWidth = w;
        }

        private void GridSplitterBetweenColumnsAndFiles_DragStarted( object sender , System.Windows.Controls.Primitives.DragStartedEventArgs e )
        {
            // Passing false computes a cap from the current window and column widths for this
            // drag.
            SetBrowserColumn1FilesMaxWidth( false );
        }

        private void SetBrowserColumn1FilesMaxWidth( bool auto )
        {
            // true lifts the cap to 5000, the same upper bound used when the width is saved.
            if ( auto )
                BrowserColumn1Files.MaxWidth = 5000;
            else
            {
                // Leaves 30 pixels for the splitter and margins and another 120 for the file list,
                // so the columns pane cannot squeeze the files out. Example: 1200 wide with a 300
                // column gives 870 - 120 = 750; a narrower window gives zero.
                var w = MainGrid.ActualWidth - BrowserColumn0.ActualWidth - 30;
                BrowserColumn1Files.MaxWidth = Math.Max(0, w - 120);
            }
        }

        private void TLayoutOC_Click( object sender , RoutedEventArgs e )
        {
            // The layout is applied first and the choice is then stored as OC's integer value, 0.
            SetLayoutMode( LayoutModes.OC,false );
            Properties.Settings.Default.LayoutMode =  ( int )LayoutModes.OC ;
        }

        private void TLayoutDual_Click( object sender , RoutedEventArgs e )
        {
            // The value stored for DUAL is 2.
            SetLayoutMode( LayoutModes.DUAL ,false );
            Properties.Settings.Default.LayoutMode = ( int ) LayoutModes.DUAL;
        }

    }
}
