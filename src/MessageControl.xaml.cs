/*
 * Shows a list of message entries in a panel that animates open and closed, or puts the newest
 * entry in the main window title. Add appends each entry to the bound collection. For any type
 * other than "L", Add then either sets the window title for a time or opens a short popup that
 * closes after a delay. Open switches to a taller extended view and Close collapses it. Expand and
 * collapse share one DoubleAnimation, and FinalSize carries each target height to
 * AnimationCompleted. Two token sources cancel the pending wait of an earlier message when a newer
 * one arrives.
 */
using Reactive.EventAggregator;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for MessageControl.xaml
    /// </summary>
    public partial class MessageControl : UserControl
    {
        /// <summary>
        /// Bound as the items source of msgLB in the constructor, so every entry added here appears
        /// in the list.
        /// </summary>
        public ObservableCollection<MessageEvent> MessageCollection;
        /// <summary>
        /// Replaced on each expand after cancelling the previous one, so a pending auto-collapse
        /// wait from an older message ends in the caught TaskCanceledException instead of
        /// collapsing the panel.
        /// </summary>
        CancellationTokenSource CollapseTokenSource;
        /// <summary>
        /// One animation reused for every expand and collapse; From and To are reassigned before
        /// each BeginAnimation, and a short expand adds onto the previous To.
        /// </summary>
        DoubleAnimation dblAnim;
        /// <summary>
        /// Target height of the latest animation; AnimationCompleted writes it to LBHolder.Height
        /// because FillBehavior.Stop, once an expand sets it, drops the animated value when the
        /// animation ends.
        /// </summary>
        double FinalSize;
        CancellationTokenSource TitleTokenSource;
        /// <summary>
        /// Cleared by Open so that a wait left over from a short popup does not close the extended
        /// view; the next short expand sets it back to true.
        /// </summary>
        bool AutoCollapse;

        public MessageControl()
        {
            MessageCollection = new ObservableCollection<MessageEvent>();
            FinalSize = 1;
            AutoCollapse = true;
            InitializeComponent();

            // Added before the binding is set, so the list starts with one entry.
            this.MessageCollection.Add(new MessageEvent("Started", "I"));
            msgLB.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = MessageCollection });
            // Scrolls the list by pixels rather than by whole items.
            msgLB.SetValue(VirtualizingPanel.ScrollUnitProperty, System.Windows.Controls.ScrollUnit.Pixel);

            // Starts collapsed: hidden and 1 high, which matches FinalSize and the animation's
            // starting values of 1.
            LBHolder.Visibility = Visibility.Hidden;
            LBHolder.Height = 1;

            // From and To start at 1, so the first short expand adds ItemHeight + 8 to 1.
            dblAnim = new DoubleAnimation();
            dblAnim.From = 1;
            dblAnim.To = 1;
            dblAnim.Completed += AnimationCompleted;
        }

        public void Add(MessageEvent m)
        {
            this.MessageCollection.Add(m);
            if (m.MessageType != "L")
            {
                if (Properties.Settings.Default.ShowNotificationInTitleBar)
                {
                    // Neither TitleNotify nor AnimationExpand is awaited, so Add returns before
                    // the title reset or the collapse delay runs.
                    TitleNotify(m.Message.Count());
                } else
                    AnimationExpand(m.Message.Count());
            }
        }


        /// <summary>
        /// Shows the newest message in the title for 120 ms per character, for example 3000 ms for
        /// 25 characters. It cancels any earlier wait first, so a cancelled wait skips its title
        /// reset and the next message keeps the title. With letters at 0 it only shows the list's
        /// scrollbar.
        /// </summary>
        private async Task TitleNotify(int letters = 0)
        {
            if (TitleTokenSource != null)
                TitleTokenSource.Cancel();
            TitleTokenSource = new CancellationTokenSource();
            if (letters != 0)
            {
                try
                {
                    Window MainWindow = System.Windows.Application.Current.MainWindow;
                    // Reads the last entry in the collection, which is the message that Add has
                    // just appended.
                    MainWindow.Title = CenterTextWithSpaces(MessageCollection[MessageCollection.Count - 1].Message);
                    await Task.Delay(120 * letters, TitleTokenSource.Token);
                    MainWindow.Title = "One Commander ";
                }
                catch (Exception e) { }
            } else
            {
                ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
            }
        }

        private string CenterTextWithSpaces(string text)
        {
            text = "  ⬤  " + text;
            string Title = "One Commander ";
            return Title + " " + text;
        }

        /// <summary>
        /// A non-zero letters value opens the short popup and 0 opens the extended view. The work
        /// is queued on the dispatcher at Background priority. For example, with ItemHeight 20, To
        /// goes from 1 to 29 and is clamped to 28. Later short expands stay at 28 until a collapse
        /// resets To to 1.
        /// </summary>
        private async Task AnimationExpand(int letters = 0)
        {
            await Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(async () =>
            {
                if (CollapseTokenSource != null)
                    CollapseTokenSource.Cancel();
                CollapseTokenSource = new CancellationTokenSource();
                // Starts from the current height so that a running animation continues smoothly;
                // the height is clamped to at least 1.
                dblAnim.From = LBHolder.ActualHeight;
                if (dblAnim.From < 1) dblAnim.From = 1;
                if (letters != 0)
                {
                    dblAnim.To += (Properties.Settings.Default.ItemHeight + 8);
                    if (dblAnim.To > 28) dblAnim.To = 28;
                    msgLB.ItemTemplate = this.Resources["MessageEventSimple"] as DataTemplate;
                    btnMinimize.Visibility = Visibility.Hidden;
                }
                else
                {
                    dblAnim.To = Properties.Settings.Default.ItemHeight * 8;
                    msgLB.ItemTemplate = this.Resources["MessageEventExtended"] as DataTemplate;
                    btnMinimize.Visibility = Visibility.Visible;
                }
                dblAnim.FillBehavior = FillBehavior.Stop;
                dblAnim.Duration = new Duration(TimeSpan.FromMilliseconds(400));
                if (msgLB.Items.Count > 0)
                {
                    // Lays out the list so the entry that was just added can be scrolled into
                    // view.
                    msgLB.UpdateLayout();
                    var lastItem = msgLB.Items[msgLB.Items.Count - 1];
                    if (lastItem != null)
                        msgLB.ScrollIntoView(lastItem);
                }
                // Stores the target height so that AnimationCompleted can keep it after the
                // animation ends.
                FinalSize = (double)dblAnim.To;
                LBHolder.BeginAnimation(Grid.HeightProperty, dblAnim);
                LBHolder.Visibility = Visibility.Visible;
                // Waits 120 ms per character, for example 4800 ms for 40 characters, and then
                // collapses. A newer message cancels this wait, and Open prevents the collapse by
                // clearing AutoCollapse.
                if (letters != 0)
                {
                    this.AutoCollapse = true;
                    ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Disabled);
                    // wait before collapsing
                    try
                    {
                        await Task.Delay(120 * letters, CollapseTokenSource.Token);
                        if (AutoCollapse) AnimationCollapse();
                    } catch(TaskCanceledException tce) { }
                }
                else
                {
                    ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
                }
            }));
        }

        /// <summary>
        /// Animates from the current height down to 1; AnimationCompleted then hides the panel
        /// because FinalSize is below 5.
        /// </summary>
        private void AnimationCollapse()
        {
            dblAnim.From = LBHolder.ActualHeight;
            dblAnim.To = 1;
            FinalSize = 1;
            LBHolder.BeginAnimation(Grid.HeightProperty, dblAnim);
        }

        /// <summary>
        /// Runs when dblAnim finishes. It fixes the height at FinalSize and hides the panel when
        /// that height is below 5.
        /// </summary>
        private void AnimationCompleted(object sender, EventArgs e)
        {
            LBHolder.Height = FinalSize;
            if (FinalSize < 5) LBHolder.Visibility = Visibility.Hidden;
        }

        private void LBHolder_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Collapses only below 35, which includes the short popup capped at 28; taller views stay
        /// open.
        /// </summary>
        private void LBHolder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (LBHolder.ActualHeight < 35) AnimationCollapse();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            AnimationCollapse();
        }

        /// <summary>
        /// Works as a toggle. Above 40 the panel collapses. Otherwise it opens the extended view
        /// with AutoCollapse cleared, so a pending short-popup wait cannot close it.
        /// </summary>
        public void Open()
        {
            if (LBHolder.ActualHeight > 40)
            {
                AnimationCollapse();
            }
            else
            {
                AutoCollapse = false;
                ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
                AnimationExpand();
            }
        }

        public void Close()
        {
            // Does nothing when the panel is already 15 or lower.
            if (LBHolder.ActualHeight > 15) AnimationCollapse();
        }
    }
}
