/*
 * Reflows a two-column Grid into stacked rows when it gets too narrow. On each size change it
 * compares the grid's width with the sum of both columns' MinWidth. At or below that sum, the
 * first child in column 1 moves to column 0, row 1, column 1 shrinks to zero width, and a
 * StackPanel is left-aligned. Above it, the first child in row 1 returns to column 1, row 0, the
 * column goes back to star width, and a StackPanel is right-aligned.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;


namespace ObreLix.Resources.Behaviors
{
    public class ResponsiveGridBehavior : Behavior<Grid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SizeChanged += GridSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= GridSizeChanged;
        }

        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as Grid;

            if (grid == null && grid.ColumnDefinitions.Count != 2 && grid.RowDefinitions.Count != 2)
            {
                return;
            }

            double column1MinWidth = grid.ColumnDefinitions[0].MinWidth;
            double column2MinWidth = grid.ColumnDefinitions[1].MinWidth;

            // Example: with MinWidths 300 and 250, a width of 550 or less stacks the content, and
            // 551 or more restores it.
            if (grid.ActualWidth <= column1MinWidth + column2MinWidth)
            {
                // Reset the content of the second column to go a single row
                var contentForColumn2 = GetContentForColumn(grid, 1);
                if (contentForColumn2 != null)
                {
                    // Collapse the second column
                    grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                    Grid.SetColumn(contentForColumn2, 0);
                    Grid.SetRow(contentForColumn2, 1);
                    if(contentForColumn2 is StackPanel)
                    {
                        (contentForColumn2 as StackPanel).HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
            }
            else
            {
                // Restore the second column and its content
                var firstRowAndSecondColumnContent = GetContentForRow(grid, 1);
                if (firstRowAndSecondColumnContent != null)
                {
                    // Expand the second column
                    grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1, GridUnitType.Star); // Restore original star width
                    Grid.SetColumn(firstRowAndSecondColumnContent, 1);
                    Grid.SetRow(firstRowAndSecondColumnContent, 0);
                    if (firstRowAndSecondColumnContent is StackPanel)
                    {
                        (firstRowAndSecondColumnContent as StackPanel).HorizontalAlignment = HorizontalAlignment.Right;
                    }
                }
            }
        }

        private UIElement GetContentForColumn(Grid grid, int column)
        {
            // Assuming the content is a direct child of the grid and only one per column
            UIElement content = null;
            // Scans Children in order and returns the first child whose Grid.Column matches, or
            // null; a child with no column set counts as column 0.
            foreach (UIElement child in grid.Children)
            {
                if (Grid.GetColumn(child) == column)
                {
                    content = child;
                    break;
                }
            }
            return content;
        }

        private UIElement GetContentForRow(Grid grid, int row)
        {
            // Assuming the content is a direct child of the grid and only one per row
            UIElement content = null;
            foreach (UIElement child in grid.Children)
            {
                if (Grid.GetRow(child) == row)
                {
                    content = child;
                    break;
                }
            }
            return content;
        }
    }
}
