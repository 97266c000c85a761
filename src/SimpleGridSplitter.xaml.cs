/*
 * Provides a thin horizontal bar, hosted in a row of a parent Grid, that resizes the grid's rows
 * when dragged with the mouse or moved with the Up and Down keys. Each movement becomes a pixel
 * delta for ResizeRows. It reads the current row heights into myrow and clamps the delta so the
 * rows on each side cannot shrink below their combined MinHeight. It then takes space from one or
 * more rows through the Shrink helpers and writes fixed pixel heights back. Holding Shift changes
 * which rows give up space. A drag of more than 5 pixels ends with GridBehaviour.SnapToNearest.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melratra
{
    public partial class SimpleGridSplitter : UserControl
    {
        /// <summary>
        /// Pixels moved for each Up or Down key press; the default is 1.0.
        /// </summary>
        public static readonly DependencyProperty KeyboardIncrementProperty = DependencyProperty.Register(
            "KeyboardIncrement", typeof(double), typeof(SimpleGridSplitter), new FrameworkPropertyMetadata { DefaultValue = 1.0 });

        /// <summary>
        /// Mouse position at button-down, compared at button-up to decide whether to snap.
        /// </summary>
        private Point DragStartPoint;
        Point lastPosition;
        bool dragging;
        /// <summary>
        /// Highest row index handled, so the parent grid needs at least totalrows + 1 row
        /// definitions.
        /// </summary>
        int totalrows = 2; // the max row number (has 3 rows, first is 0)
        /// <summary>
        /// Working row heights, filled for indexes 0 to totalrows on each resize call and then
        /// written back.
        /// </summary>
        double[] myrow = new double[5];
        /// <summary>
        /// Guards ResizeRows against re-entry. It is also cleared when mouse capture is lost.
        /// </summary>
        bool isResizing = false;

        public double KeyboardIncrement
        {
            get { return (double)GetValue(KeyboardIncrementProperty); }
            set { SetValue(KeyboardIncrementProperty, value); }
        }


        private void DetermineResizeCursor()
        {
            Cursor = Cursors.SizeNS;
        }

        public SimpleGridSplitter()
        {
            Focusable = false;
            IsTabStop = false;
            InitializeComponent();
            Mouse.AddLostMouseCaptureHandler(this, UserControl_LostMouseCapture);
            DetermineResizeCursor();
        }

        void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            isResizing = false;
        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            DetermineResizeCursor();
        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse();

            Grid grid = GetGrid();

            lastPosition = e.GetPosition(grid);
            DragStartPoint = e.GetPosition(grid);

            dragging = true;
        }

        void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {

                Grid grid = GetGrid();

                Point currentPoint = e.GetPosition(grid);


                // The delta is measured from the last processed point rather than from the drag
                // start, so each move applies only its own increment.
                double delta = currentPoint.Y - lastPosition.Y;

                ResizeRows(grid, delta);

                lastPosition = currentPoint;
            }
        }

        void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();

            dragging = false;
            // Moves of 5 pixels or less, such as a plain click, leave the heights as dragged
            // without snapping.
            if (Math.Abs(e.GetPosition(GetGrid()).Y - DragStartPoint.Y) > 5)
                GridBehaviour.SnapToNearest(GetGrid().Parent as Grid, GetGrid());
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Up gives a negative delta, so the rows above shrink and the row below grows, as in
            // an upward drag.
            if (e.Key == Key.Up)
            {
                ResizeRows(GetGrid(), -KeyboardIncrement);

                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                ResizeRows(GetGrid(), KeyboardIncrement);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Takes delta from currentrow and passes any part it cannot absorb to the row above. For
        /// example, with a height of 50, a MinHeight of 20 and a delta of 40, the row is set to 20
        /// and the remaining 10 goes up. The method returns false when it runs past row 0; rows
        /// already clamped keep their new heights.
        /// </summary>
        private bool ShrinkPrevious(Grid grid, int currentrow, double delta)
        {

            if (currentrow < 0) return false;
            bool result = true;

            if (myrow[currentrow] - delta < grid.RowDefinitions[currentrow].MinHeight)
            {
                double leftover = myrow[currentrow] - grid.RowDefinitions[currentrow].MinHeight;
                myrow[currentrow] = grid.RowDefinitions[currentrow].MinHeight;
                result = ShrinkPrevious(grid, currentrow - 1, delta - leftover);
            }
            else
            {
                myrow[currentrow] = myrow[currentrow] - delta;
            }
            return result;
        }

        /// <summary>
        /// Takes delta from the row below currentrow and passes any excess further down. It returns
        /// true no matter how the recursion ends.
        /// </summary>
        private bool ShrinkNext(Grid grid, int currentrow, double delta)
        {

            bool result = true;

            if (myrow[currentrow + 1] - delta < grid.RowDefinitions[(currentrow + 1)].MinHeight)
            {
                double leftover = myrow[currentrow + 1] - grid.RowDefinitions[currentrow + 1].MinHeight;
                myrow[currentrow + 1] = grid.RowDefinitions[currentrow + 1].MinHeight;
                result = ShrinkNext(grid, currentrow + 1, delta - leftover);
            }
            else
            {
                myrow[currentrow + 1] = myrow[currentrow + 1] - delta;
            }
            return true;
        }

        /// <summary>
        /// Takes delta from the given row and passes any excess upward, starting at the bottom row
        /// when called from ResizeRows.
        /// </summary>
        private bool ShrinkLast(Grid grid, int row, double delta)
        {


            bool result = true;

            if (myrow[row] - delta < grid.RowDefinitions[(row)].MinHeight)
            {
                double leftover = myrow[row] - grid.RowDefinitions[row].MinHeight;
                myrow[row] = grid.RowDefinitions[row].MinHeight;
                result = ShrinkLast(grid, row - 1, delta - leftover);
            }
            else
            {
                myrow[row] = myrow[row] - delta;
            }
            return true;
        }

        /// <summary>
        /// Takes delta from the given row and passes any excess downward, starting at row 0 when
        /// called from ResizeRows.
        /// </summary>
        private bool ShrinkFirst(Grid grid, int row, double delta)
        {


            if (row < 0) return false;
            bool result = true;

            if (myrow[row] - delta < grid.RowDefinitions[(row)].MinHeight)
            {
                double leftover = myrow[row] - grid.RowDefinitions[row].MinHeight;
                myrow[row] = grid.RowDefinitions[row].MinHeight;
                result = ShrinkFirst(grid, row + 1, delta - leftover);
            }
            else
            {
                myrow[row] = myrow[row] - delta;
            }
            return result;
        }

        private Grid GetGrid(GridSplitter sender)
        {
            Grid parent = sender.Parent as Grid;
            return parent;
        }

        static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// A positive deltaX moves the boundary down: the row above grows and rows below shrink. A
        /// negative deltaX does the opposite.
        /// </summary>
        private void ResizeRows(Grid grid, double deltaX)
        {
            if (isResizing) return;
            isResizing = true;
            grid.Dispatcher.BeginInvoke(DispatcherPriority.Render, EmptyDelegate);

            int currentrow = Grid.GetRow(this);
            // currentrow is the row just above the splitter's own row.
            currentrow--;

            // read current heights of rows
            for (int i = 0; i <= totalrows; i++)
            {
                myrow[i] = grid.RowDefinitions[i].ActualHeight;
            }


            // reset special cases

            double minheight = 0;
            double actualheight = 0;

            for (int i = 0; i <= currentrow; i++)
            {
                minheight += grid.RowDefinitions[i].MinHeight;
                actualheight += myrow[i];
            }

            // If the rows above cannot absorb the shrink, the delta is cut to what currentrow can
            // still give, as a negative number or zero. For example, a height of 80 with a
            // MinHeight of 50 gives min(0, 50 - 80) = -30.
            if (actualheight + deltaX < minheight)
            {
                deltaX = Math.Min(0, grid.RowDefinitions[currentrow].MinHeight - myrow[currentrow]);
            }


            minheight = 0;
            actualheight = 0;

            for (int i = currentrow + 1; i <= totalrows; i++)
            {
                minheight += grid.RowDefinitions[i].MinHeight;
                actualheight += myrow[i];
            }

            // Mirrors the clamp above for the rows below, giving the room the next row has left as
            // a positive number. For example, a height of 70 with a MinHeight of 40 gives 30.
            if (actualheight - deltaX < minheight)
            {
                deltaX = -Math.Min(0, grid.RowDefinitions[currentrow + 1].MinHeight - myrow[currentrow + 1]);
            }


            // resort heights of rows

            grid.BeginInit();

            bool result;

            // With Shift held, space is taken from the outermost row instead: from the bottom when
            // growing row 0, or from the top when growing the row below the splitter.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                result = true;

                if (deltaX > 0)
                { // row+1 is getting bigger
                    result = ShrinkLast(grid, totalrows, deltaX);
                    if (result) myrow[0] = myrow[0] + deltaX;
                }
                else
                { // row is getting bigger
                    result = ShrinkFirst(grid, 0, -deltaX);
                    if (result) myrow[currentrow + 1] = myrow[currentrow + 1] - deltaX;
                }
            }
            else
            {
                result = true;
                if (deltaX > 0)
                { // row+1 is getting bigger
                    // Once row 1 is at its MinHeight, a downward move takes space from the bottom
                    // rows upward and gives it to row 0 instead of to currentrow.
                    if (myrow[1] == grid.RowDefinitions[1].MinHeight)
                    { // list is already at minsize
                        result = ShrinkLast(grid, totalrows, deltaX);
                        if (result) myrow[0] = myrow[0] + deltaX;
                    }
                    else
                    {
                        result = ShrinkNext(grid, currentrow, deltaX);
                        if (result) myrow[currentrow] = myrow[currentrow] + deltaX;
                    }
                }
                else
                { // row is getting bigger
                    // Space taken from currentrow and the rows above is given to the row below the
                    // splitter.
                    result = ShrinkPrevious(grid, currentrow, -deltaX);
                    if (result) myrow[currentrow + 1] = myrow[currentrow + 1] - deltaX;
                }
            }

            double sum = 0;
            // execute current heights of rows
            for (int i = 0; i <= totalrows; i++)
            {
                // The last row gets whatever remains of the grid's ActualHeight, so the rows
                // always add up to the grid's height. Only the earlier rows are raised to their
                // MinHeight.
                if (i == totalrows) grid.RowDefinitions[i].Height = new GridLength(grid.ActualHeight - sum, GridUnitType.Pixel);
                else
                {
                    if (myrow[i] < grid.RowDefinitions[i].MinHeight) myrow[i] = grid.RowDefinitions[i].MinHeight;
                    grid.RowDefinitions[i].Height = new GridLength(myrow[i], GridUnitType.Pixel);
                }
                sum += myrow[i];
            }

            grid.EndInit();
            isResizing = false;
        }


        /// <summary>
        /// Throws rather than returning null, so every mouse and keyboard path requires the control
        /// to sit directly in a Grid.
        /// </summary>
        private Grid GetGrid()
        {
            Grid parent = Parent as Grid;

            if (parent == null)
            {
                throw new InvalidOperationException("SimpleGridSplitter only works when hosted in a Grid.");
            }

            return parent;
        }
    }
}
