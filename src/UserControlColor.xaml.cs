/*
 * Presents color choices for a set of shell items and reports the picked color through the
 * response event, together with the items given to Init. The combo box is filled from the static
 * properties of Colors. When the grid loads, that item count sizes it into rows of five columns,
 * and the grid's own children are placed left to right, top to bottom. The Red and Green buttons
 * raise response directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using static Melratra.cHelperFiles;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using Color = System.Windows.Media.Color;
using System.Reflection;

namespace Melratra
{
    /// <summary>
    /// UserControl to pick a color for a set of shell items
    /// </summary>
    public partial class UserControlColor : UserControl
    {
        /// <summary>
        /// Handlers receive the chosen color and the same list that was passed to Init.
        /// </summary>
        public delegate void PopupResponse(Color color, List<object> objects);
        public event PopupResponse response;
        public List<object> Shellitems = new List<object>();

        /// <summary>
        /// Column count of the color grid, also used as the divisor for row count and placement.
        /// </summary>
        private static readonly int COLUMS = 5;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserControlColor()
        {
           InitializeComponent();

            // ItemsSource holds PropertyInfo objects, one per named color on Colors, not Color
            // values.
            comboColors.ItemsSource = typeof(Colors).GetProperties();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Init(List<object> items)
        {
            // Stores the caller's list reference rather than a copy, so later changes by the
            // caller appear in what response sends.
            Shellitems = items;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btnRed_Click(object sender, RoutedEventArgs e)
        {
            response.Invoke(Colors.Red, Shellitems);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btnGreen_Click(object sender, RoutedEventArgs e)
        {
            response.Invoke(Colors.Green , Shellitems);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void table_Loaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                // Definitions are added only when none exist, so a repeated Loaded event does not
                // add more.
                if (grid.RowDefinitions.Count == 0)
                {
                    // Rows are Count / 5 + 1: 12 colors give 3 rows, and an exact multiple such as
                    // 10 also gives 3.
                    for (int i = 0; i <= (comboColors.Items.Count / COLUMS); ++i)
                    {
                        grid.RowDefinitions.Add(new RowDefinition());
                    }
                }

                if (grid.ColumnDefinitions.Count == 0)
                {
                    // Fewer than five colors give one column per color instead of five.
                    for (int i = 0; i < Math.Min(comboColors.Items.Count, COLUMS); ++i)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }

                // Arrange the elements within the grid
                for (int i = 0; i < grid.Children.Count; ++i)
                {
                    
                    {
                        // Child 7 goes to column 2, row 1; placement follows the child index, not
                        // the combo items.
                        Grid.SetColumn(grid.Children[i], i % COLUMS);
                        Grid.SetRow(grid.Children[i], i / COLUMS);
                    }
                }
            }
        }
    }
}
