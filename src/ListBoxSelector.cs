/*
 * Implements drag-box selection on a ListBox as an attached behavior. Turning EnabledProperty on
 * creates one selector per list box, kept in the private SelectorProperty, which hooks the list's
 * preview mouse events and ScrollChanged. A left press on empty space inside the
 * ScrollContentPresenter arms it (pressed). A move past the system drag distance starts the band
 * (Begin), and every later move, scroll or timer-driven scroll calls Update, which redraws the
 * adorner and sets IsSelected on realized containers. Release, lost capture, a move seen with the
 * button up, or disabling all go through End. All points are in presenter coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// Rubber-band selection for a ListBox: set ListBoxSelector.EnabledProperty to true and a
    /// press on empty space in the list, dragged, draws a band; the items it touches are
    /// selected. Without Ctrl the band replaces the selection, with Ctrl it adds to it. Dragging
    /// past an edge scrolls the list.
    /// </summary>
    public sealed class ListBoxSelector
    {
        /// <summary>
        /// Only a ListBox reacts to this property; on any other element OnEnabledChanged returns
        /// without doing anything.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ListBoxSelector),
                new UIPropertyMetadata(false, OnEnabledChanged));

        // The selector serving a list box, kept on the list box itself.
        private static readonly DependencyProperty SelectorProperty =
            DependencyProperty.RegisterAttached("Selector", typeof(ListBoxSelector), typeof(ListBoxSelector),
                new UIPropertyMetadata(null));

        private readonly ListBox listBox;
        /// <summary>
        /// Found lazily by FindPresenter on a press, and found again once the cached presenter is
        /// no longer inside the list.
        /// </summary>
        private ScrollViewer scrollViewer;
        private ScrollContentPresenter presenter;
        /// <summary>
        /// Non-null only between Begin and End, and only when the presenter has an adorner layer.
        /// </summary>
        private SelectionAdorner adorner;
        /// <summary>
        /// Runs only while a band is live; Begin starts it and End stops it.
        /// </summary>
        private readonly DispatcherTimer scrollTimer;

        /// <summary>
        /// pressed means a press on empty space was seen and not yet released; selecting means the
        /// drag passed the threshold and the band is live.
        /// </summary>
        private bool pressed;
        private bool selecting;
        /// <summary>
        /// startPoint is where the press happened, and currentPoint is the latest pointer position,
        /// the band's moving corner.
        /// </summary>
        private Point startPoint;
        private Point currentPoint;

        // The band's fixed corner follows the list as it scrolls: it is kept as an offset from a
        // shown item, moved to another shown item at each update.
        private Point anchorPoint;
        /// <summary>
        /// The data item, not its container, is kept; each Update looks its container up again
        /// through ItemContainerGenerator.
        /// </summary>
        private object anchorItem;
        private Point anchorOffset;

        /// <summary>
        /// Items selected when the band began. After a begin without Ctrl this set is empty because
        /// UnselectAll ran first; its items stay selected whatever the band covers.
        /// </summary>
        private HashSet<object> selectedBefore;

        /// <summary>
        /// Turning the property on creates a selector only if none is stored, so setting true twice
        /// attaches once.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = d as ListBox;
            if (listBox == null) return;

            ListBoxSelector selector = (ListBoxSelector)listBox.GetValue(SelectorProperty);
            if ((bool)e.NewValue)
            {
                if (selector == null)
                    listBox.SetValue(SelectorProperty, new ListBoxSelector(listBox));
            }
            else if (selector != null)
            {
                selector.Detach();
                listBox.ClearValue(SelectorProperty);
            }
        }

        private ListBoxSelector(ListBox listBox)
        {
            this.listBox = listBox;
            scrollTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Input, ScrollTimer_Tick, listBox.Dispatcher);
            // The DispatcherTimer constructor that takes a callback starts the timer at once, so
            // it is stopped here until a band begins.
            scrollTimer.Stop();

            listBox.PreviewMouseLeftButtonDown += ListBox_PreviewMouseLeftButtonDown;
            listBox.PreviewMouseMove += ListBox_PreviewMouseMove;
            listBox.PreviewMouseLeftButtonUp += ListBox_PreviewMouseLeftButtonUp;
            listBox.LostMouseCapture += ListBox_LostMouseCapture;
            // ScrollChanged is a routed event raised by the inner ScrollViewer, so it is caught
            // with AddHandler on the list box.
            listBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ListBox_ScrollChanged));
        }

        private void Detach()
        {
            // End runs first so a live band gives up capture and its adorner before the handlers
            // go. RemoveHandler with a new delegate works because delegates on the same target and
            // method compare equal.
            End();
            listBox.PreviewMouseLeftButtonDown -= ListBox_PreviewMouseLeftButtonDown;
            listBox.PreviewMouseMove -= ListBox_PreviewMouseMove;
            listBox.PreviewMouseLeftButtonUp -= ListBox_PreviewMouseLeftButtonUp;
            listBox.LostMouseCapture -= ListBox_LostMouseCapture;
            listBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ListBox_ScrollChanged));
        }

        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In Single mode only one item can be selected, so no band starts. A press while a
            // band is live is ignored.
            if (selecting || listBox.SelectionMode == SelectionMode.Single) return;
            if (!FindPresenter()) return;

            // Only empty space inside the shown rows starts a band: not the scroll bars, not an
            // item (a press there clicks or drags the item).
            Point p = e.GetPosition(presenter);
            // The presenter's own area leaves out the scroll bars.
            if (p.X < 0 || p.Y < 0 || p.X > presenter.ActualWidth || p.Y > presenter.ActualHeight) return;
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (!(source is Visual)) return;
            // ContainerFromElement walks up from the hit element; a non-null result means the
            // press landed on an item.
            if (ItemsControl.ContainerFromElement(listBox, source) != null) return;

            // The press is not marked handled, so the list still processes it normally.
            pressed = true;
            startPoint = p;
        }

        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!pressed) return;
            // The button is up but no release reached the list, so the state is reset here.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                End();
                return;
            }

            Point p = e.GetPosition(presenter);
            if (!selecting)
            {
                // For example, if both minimums are 4, a move from (10,10) to (12,13) stays a
                // click, while a move to (15,10) begins the band.
                if (Math.Abs(p.X - startPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(p.Y - startPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;
                // Begin runs once per drag. Later moves only store the point and call Update.
                Begin();
            }

            currentPoint = p;
            Update();
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            End();
        }

        private void ListBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // End itself releases capture, which raises this event. By then selecting is already
            // false, so End does not run twice.
            if (selecting) End();
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A scroll shifts the rows under a fixed pointer, so the band and the selection are
            // recomputed.
            if (selecting) Update();
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // The pointer is read directly because no mouse event arrives while it rests past an
            // edge.
            if (!selecting) return;

            // Past an edge the list scrolls a line per tick; ScrollChanged then moves the band.
            Point p = Mouse.GetPosition(presenter);
            // The two axes are checked separately, so a pointer past a corner scrolls both ways.
            if (p.Y < 0) scrollViewer.LineUp();
            else if (p.Y > presenter.ActualHeight) scrollViewer.LineDown();
            if (p.X < 0) scrollViewer.LineLeft();
            else if (p.X > presenter.ActualWidth) scrollViewer.LineRight();
        }

        private void Begin()
        {
            selecting = true;

            // The list is cleared before selectedBefore is filled. A plain drag therefore starts
            // from nothing, while a drag with Ctrl keeps the current selection as its base.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                listBox.UnselectAll();
            selectedBefore = new HashSet<object>();
            foreach (object item in listBox.SelectedItems)
                selectedBefore.Add(item);

            anchorPoint = startPoint;
            anchorItem = null;
            // The anchor starts at the press point and is tied to a row in view, so later
            // scrolling moves it with the content.
            RebaseAnchor();

            // With capture, moves past the list's edges still arrive, which the edge scrolling
            // needs.
            listBox.CaptureMouse();

            // Without an adorner layer the band still selects items; it is just not drawn.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(presenter);
            if (layer != null)
            {
                adorner = new SelectionAdorner(presenter);
                layer.Add(adorner);
            }
            scrollTimer.Start();
        }

        private void End()
        {
            // Cleared even when no band started, so a click without a drag just disarms.
            pressed = false;
            if (!selecting) return;
            // Set before capture is released so the LostMouseCapture handler sees no band.
            selecting = false;

            scrollTimer.Stop();
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(presenter);
                if (layer != null) layer.Remove(adorner);
                adorner = null;
            }
            anchorItem = null;
            selectedBefore = null;

            if (listBox.IsMouseCaptured) listBox.ReleaseMouseCapture();
        }

        /// <summary>
        /// Redraws the band from the anchor to the pointer and selects the shown items it touches;
        /// the others fall back to their state when the band began.
        /// </summary>
        private void Update()
        {
            // The anchor follows its item while that item's container is realized inside the
            // presenter. For example, with anchorOffset (5,10), a scroll that moves the row's top
            // from y=40 to y=20 puts the anchor at y=30. Otherwise the last anchorPoint stays.
            if (anchorItem != null)
            {
                FrameworkElement container = listBox.ItemContainerGenerator.ContainerFromItem(anchorItem) as FrameworkElement;
                if (container != null && presenter.IsAncestorOf(container))
                    anchorPoint = container.TranslatePoint(anchorOffset, presenter);
            }
            // The anchor then moves to a row in view, so it survives its old row scrolling out of
            // realization.
            RebaseAnchor();

            // Rect built from two points normalizes them, so the band may be dragged in any
            // direction from the anchor.
            Rect band = new Rect(anchorPoint, currentPoint);
            if (adorner != null) adorner.Band = band;

            foreach (ListBoxItem container in ShownContainers())
            {
                // Each row's bounds are taken in presenter coordinates, the same space as the
                // band.
                Rect bounds = container.TransformToAncestor(presenter).TransformBounds(new Rect(container.RenderSize));
                object item = listBox.ItemContainerGenerator.ItemFromContainer(container);
                bool select = bounds.IntersectsWith(band) || selectedBefore.Contains(item);
                // IsSelected is written only when it changes, so unchanged rows raise no selection
                // events.
                if (container.IsSelected != select) container.IsSelected = select;
            }
        }

        // Ties the anchor to the first item whose row is in view, so it survives scrolling.
        private void RebaseAnchor()
        {
            // The visible area of the presenter, at its own origin.
            Rect view = new Rect(presenter.RenderSize);
            foreach (ListBoxItem container in ShownContainers())
            {
                Rect bounds = container.TransformToAncestor(presenter).TransformBounds(new Rect(container.RenderSize));
                if (!bounds.IntersectsWith(view)) continue;
                anchorItem = listBox.ItemContainerGenerator.ItemFromContainer(container);
                // The anchor is stored as a point in that row's coordinates. If no row is in view,
                // anchorItem keeps its previous value.
                anchorOffset = presenter.TranslatePoint(anchorPoint, container);
                return;
            }
        }

        // The item containers in the presenter's visual tree: the ones the list has realized.
        private List<ListBoxItem> ShownContainers()
        {
            // Depth-first walk. It stops at a container of this list, so ListBoxItems nested
            // inside an item are not counted, and collapsed containers are skipped.
            List<ListBoxItem> containers = new List<ListBoxItem>();
            Stack<DependencyObject> pending = new Stack<DependencyObject>();
            pending.Push(presenter);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Pop();
                ListBoxItem container = current as ListBoxItem;
                if (container != null && ItemsControl.ItemsControlFromItemContainer(container) == listBox)
                {
                    if (container.IsVisible) containers.Add(container);
                    continue;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                    pending.Push(VisualTreeHelper.GetChild(current, i));
            }
            return containers;
        }

        private bool FindPresenter()
        {
            // The cached presenter is reused while it is still inside the list.
            if (presenter != null && presenter.IsDescendantOf(listBox)) return true;

            scrollViewer = null;
            presenter = null;
            Queue<DependencyObject> pending = new Queue<DependencyObject>();
            pending.Enqueue(listBox);
            // Breadth-first, so the ScrollViewer nearest the list (from its own template) is found
            // before any inside item templates.
            while (pending.Count > 0 && scrollViewer == null)
            {
                DependencyObject current = pending.Dequeue();
                scrollViewer = current as ScrollViewer;
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                    pending.Enqueue(VisualTreeHelper.GetChild(current, i));
            }
            if (scrollViewer == null || scrollViewer.Template == null) return false;

            // The template part with this name is the presenter that the rows render in. A
            // template without it means no band can start.
            presenter = scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer) as ScrollContentPresenter;
            return presenter != null;
        }

        /// <summary>
        /// The band, drawn over the list's rows.
        /// </summary>
        private sealed class SelectionAdorner : Adorner
        {
            /// <summary>
            /// Rect.Empty until the first Update, so nothing is drawn before then.
            /// </summary>
            private Rect band = Rect.Empty;
            private readonly Brush fill;
            private readonly Pen border;

            public SelectionAdorner(UIElement adornedElement) : base(adornedElement)
            {
                // Not hit-testable, so the band never takes mouse input from the list.
                IsHitTestVisible = false;
                fill = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.25 };
                // Frozen once, so each render reuses the same brush and pen.
                fill.Freeze();
                border = new Pen(SystemColors.HighlightBrush, 1);
                border.Freeze();
            }

            public Rect Band
            {
                set
                {
                    band = value;
                    InvalidateVisual();
                }
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // Clipped to the presenter's area, so a pointer past an edge draws the band only
                // up to the visible rows.
                Rect shown = Rect.Intersect(band, new Rect(AdornedElement.RenderSize));
                if (shown.IsEmpty) return;
                drawingContext.DrawRectangle(fill, border, shown);
            }
        }
    }
}
