/*
 * Animates the heights of rows 0 to totalrows of MainGrid so that they fit inside ParentGrid. Each
 * public method computes a target height per row into a five-slot array and hands it to
 * ResizePanel, usually giving row 0 whatever ParentGrid height is left after the other rows.
 * ResizePanel animates each row from its current ActualHeight to its target, then writes the
 * targets as fixed pixel heights when the storyboard completes. Blockers.AnimationInProgress stays
 * true in between. MaximizeFirstInstant instead sets heights at once, without animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Melratra;
using Melratra.Properties;

namespace Melratra
{
    class GridBehaviour
    {
        /// <summary>
        /// Highest row index touched; loops run over 0..totalrows or 1..totalrows, so MainGrid
        /// needs at least totalrows + 1 row definitions.
        /// </summary>
        static int totalrows = 2;

        /// <summary>
        /// The chosen row gets a fixed 200 px target and the other rows in 1..totalrows keep their
        /// current heights; row 0 takes what is left.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ExpandOne(Grid ParentGrid, Grid MainGrid, int RowToExpand)
        {

            double[] myrow = new double[5]; // simulating a wrapping class array

            //start by collecting all the rows height

            double occupiedHeight = 0;

            // myrow[0] is still 0 after this loop, so the MinHeight test below compares only the
            // leftover space with row 0's MinHeight.
            for (int i = 1; i <= totalrows; i++)
            {
                if (i == RowToExpand)
                {
                    myrow[i] = 200;
                }
                else
                    myrow[i] = MainGrid.RowDefinitions[i].ActualHeight;

                occupiedHeight += myrow[i];
            }

            // Row 0 gets the space left after the other rows, and only if that exceeds its
            // MinHeight; otherwise it keeps its height. Example: parent 800, rows 200 and 150
            // give row 0 450.
            double maxListTop = ParentGrid.ActualHeight - occupiedHeight;

            //now let's distribute the bonus equally..

            if ((myrow[0] + maxListTop) > MainGrid.RowDefinitions[0].MinHeight)
                myrow[0] = maxListTop;
            else
                myrow[0] = MainGrid.RowDefinitions[0].ActualHeight;

            ResizePanel(ParentGrid, MainGrid, myrow);
        }


        /// <summary>
        /// Drops one row to its MinHeight and gives row 0 all the remaining space, with no
        /// MinHeight check on row 0. Example: parent 600, row 1 at 150 minimized to MinHeight 30
        /// and row 2 at 100 give row 0 470.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MinimizeRow(Grid ParentGrid, Grid MainGrid, int RowToMinimize)
        {


            double[] myrow = new double[5]; // simulating a wrapping class array

            //start by collecting all the rows height

            double occupiedHeight = 0;

            for (int i = 1; i <= totalrows; i++)
            {
                if (i == RowToMinimize)
                {
                    myrow[i] = MainGrid.RowDefinitions[i].MinHeight;
                }
                else
                    myrow[i] = MainGrid.RowDefinitions[i].ActualHeight;

                occupiedHeight += myrow[i];
            }

            double maxListTop = ParentGrid.ActualHeight - occupiedHeight;

            //now let's distribute the bonus equally..

            myrow[0] = maxListTop;

            ResizePanel(ParentGrid, MainGrid, myrow);
        }

        /// <summary>
        /// Rows whose ActualHeight is from their MinHeight up to just under 60 snap to MinHeight,
        /// and the leftover space is split equally among the other rows over a 100 ms animation.
        /// Example: parent 600 and rows 400, 45 and 155, with row 1 MinHeight 30, leave 15 spare,
        /// so the rows become 407.5, 30 and 162.5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SnapToNearest(Grid ParentGrid, Grid MainGrid)
        {
            //in this routine we check if any row is bellow 60 points..
            int nminimal = 0;

            double[] myrow = new double[5]; // simulating a wrapping class array
            bool[] isMinimized = new bool[5]; // simulating a wrapping class array

            //start by collecting all the rows height
            double occupiedHeight = 0;

            for (int i = 0; i <= totalrows; i++)
            {
                double heightOfTheRow = MainGrid.RowDefinitions[i].ActualHeight;

                // A row below its MinHeight is not counted as minimized; it keeps its ActualHeight
                // and still shares the leftover.
                if (heightOfTheRow >= MainGrid.RowDefinitions[i].MinHeight && heightOfTheRow < 60)
                {
                    isMinimized[i] = true;
                    nminimal++;
                    myrow[i] = MainGrid.RowDefinitions[i].MinHeight;
                    occupiedHeight += MainGrid.RowDefinitions[i].MinHeight;
                }

                else
                {
                    isMinimized[i] = false;
                    // myrow starts at zero, so += here just stores the current height.
                    myrow[i] += MainGrid.RowDefinitions[i].ActualHeight;
                    occupiedHeight += MainGrid.RowDefinitions[i].ActualHeight;
                }
            }

            double maxListTop = ParentGrid.ActualHeight - occupiedHeight;

            //now let's distribute the bonus equally..
            double maxListPartion = maxListTop / ((totalrows + 1) - nminimal);

            for (int i = 0; i <= totalrows; i++)
            {
                if (!isMinimized[i])
                    myrow[i] += maxListPartion;
            }

            ResizePanel(ParentGrid, MainGrid, myrow, true);
        }


        /// <summary>
        /// The chosen panel gets the parent height minus the other rows' MinHeights, and every
        /// other row drops to its MinHeight. Nothing happens if the minimums alone exceed the
        /// parent. Example: parent 600 and minimums 30 and 40 give the panel 530.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MaximizePanel(Grid ParentGrid, Grid MainGrid, int panel)
        {

            double[] myrow = new double[5]; // simulating a wrapping class array

            //start by collecting all the rows height

            double occupiedHeight = 0;

            for (int i = 0; i <= totalrows; i++)
            {
                if (i != panel)
                    occupiedHeight += MainGrid.RowDefinitions[i].MinHeight;
            }


            double maxListTop = ParentGrid.RenderSize.Height - occupiedHeight;

            if (maxListTop < 0)
                return;

            //now let's distribute the bonus equally..

            for (int i = 0; i <= totalrows; i++)
            {
                if (i == panel)
                    myrow[i] = maxListTop;

                else
                    myrow[i] = MainGrid.RowDefinitions[i].MinHeight;
            }


            ResizePanel(ParentGrid, MainGrid, myrow);
        }

        /// <summary>
        /// Works out row 0 the same way MaximizePanel would for panel 0, but writes the heights
        /// directly and leaves Blockers untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MaximizeFirstInstant(Grid ParentGrid, Grid MainGrid)
        {

            //start by collecting all the minimum rows height

            double occupiedHeight = 0;

            for (int i = 1; i <= totalrows; i++)
            {
                occupiedHeight += MainGrid.RowDefinitions[i].MinHeight;
            }

            double maxListTop = ParentGrid.RenderSize.Height - occupiedHeight;

            if (maxListTop < 0)
                return;

            MainGrid.RowDefinitions[0].Height = new GridLength(maxListTop, GridUnitType.Pixel);
            for (int i = 1; i <= totalrows; i++)
            {
                MainGrid.RowDefinitions[i].Height = new GridLength(MainGrid.RowDefinitions[i].MinHeight, GridUnitType.Pixel);
            }
        }


        //Resize the indicated row and distribute the proportial ammount to Row0
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ResizePanel(Grid ParentGrid, Grid MainGrid, double[] myrow, bool quick = false)
        {
            // Raised before the storyboard is built and cleared only in Completed, so it stays set
            // for the whole animation.
            Blockers.AnimationInProgress = true;
            Storyboard CalcedStoryboard = new Storyboard();

            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;


            GridLengthAnimation[] gl = new GridLengthAnimation[5];

            for (int i = 0; i <= totalrows; i++)
            {
                gl[i] = new GridLengthAnimation();

                gl[i].To = new GridLength(myrow[i], GridUnitType.Pixel);
                // Each animation starts from the row's current rendered height in pixels, whatever
                // its Height was declared as.
                gl[i].From = new GridLength(MainGrid.RowDefinitions[i].ActualHeight, GridUnitType.Pixel);

                // Among the methods here, only SnapToNearest passes quick.
                if (quick)
                    gl[i].Duration = new Duration(System.TimeSpan.FromMilliseconds(100));
                else
                    gl[i].Duration = new Duration(System.TimeSpan.FromMilliseconds(400));

                Storyboard.SetTarget(gl[i], MainGrid.RowDefinitions[i]);
                Storyboard.SetTargetProperty(gl[i], new PropertyPath(RowDefinition.HeightProperty));

                CalcedStoryboard.Children.Add(gl[i]);
            }
            // With Stop, the animated values are dropped when the storyboard ends, so the handler
            // below must write the final heights as local values, or the rows would revert.
            CalcedStoryboard.FillBehavior = FillBehavior.Stop;
            CalcedStoryboard.Completed +=
 delegate (object param0, System.EventArgs param1)
 {

     for (int i = 0; i <= totalrows; i++)
     {
         // Negative targets are not written, so such a row falls back to its previous Height once
         // the animation stops.
         if (myrow[i] >= 0)
         {
             MainGrid.RowDefinitions[i].Height = new GridLength(myrow[i], GridUnitType.Pixel);
         }
     }

     Blockers.AnimationInProgress = false;
 };

            CalcedStoryboard.Begin();

        }
    }

}
