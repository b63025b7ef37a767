/*
 * Hides or shows toolbar sections in a three-column Grid as it resizes. On each size change it
 * divides the grid's actual width evenly by the column count, sums the rendered widths of the
 * content in the first and last columns, and compares each sum with that share. The named
 * page-navigation StackPanel collapses when the left content is wider than the share. When the
 * right content is wider, the UniformGrid collapses and a CollapsibleDocumentViewerBar shows in
 * its place.
 */
using ObreLix.Views.Controls;
using ObreLix.Views.Controls.DocumentViewer;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace ObreLix.Resources.Behaviors
{
    public class CollapsibleGridBehavior : Behavior<Grid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SizeChanged += GridSizeChanged;
        }
        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= GridSizeChanged;

            base.OnDetaching();
        }

        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
    
            var grid = sender as Grid;

            if (grid == null && grid.ColumnDefinitions.Count != 3)
            {
                return;
            }

            // This is an even split that ignores the column definitions, e.g. a 900-wide grid
            // gives 300 per column.
            var perColumnWidth = grid.ActualWidth / grid.ColumnDefinitions.Count; //This will ge the approximate value

            var leftChildrenWidth = GetColumnChildrenWidth(grid, 0);
            var rightChildrenWidth = GetColumnChildrenWidth(grid, 2);
            CollapseControl<StackPanel>(grid, (perColumnWidth < leftChildrenWidth), "PageNavButtonStackPanel");
            // Example: share 300 and right content 340 collapse ViewingControls and show
            // CollapsibleViewingControls; right content 250 does the reverse; at exactly 300 both
            // stay visible.
            CollapseControl<UniformGrid>(grid,(perColumnWidth < rightChildrenWidth), "ViewingControls");
            CollapseControl<CollapsibleDocumentViewerBar>(grid, (perColumnWidth > rightChildrenWidth), "CollapsibleViewingControls");

        }

        /// <summary>
        /// Returns the total width of the children inside a grid column excluding the child that is a panel
        /// </summary>
        private double GetColumnChildrenWidth(Grid grid, int column)
        {
            double result = 0;
            foreach (UIElement child in grid.Children)
            {
                int itemColumn = Grid.GetColumn(child);
                var element = child as FrameworkElement;

                if (element != null && itemColumn == column)
                {
               
                    // A panel is measured by the content inside it rather than by its own
                    // ActualWidth, so the sum reflects what its children occupy and not the space
                    // the panel was given.
                    if (IsPanel(child as FrameworkElement))
                    {
                        //We add the child of the panel
                        result += GetPanelChildrenWidth(child as FrameworkElement);
                    }
                    else
                    {
                        // Add the actual width of the child element in the grid column
                        result += element.ActualWidth;
                    }
                }
            }
            return result;
        }

        //Recursively loops through every panel children to get the width size without the panel control it self
        private bool IsPanel(FrameworkElement element)
        {
            return (typeof(Panel).IsAssignableFrom(element.GetType()));
        }

        private double GetPanelChildrenWidth(FrameworkElement element)
        {
            double result = 0;
            // Walks visual children: nested panels recurse and add their own left and right
            // margins, while leaf controls add ActualWidth plus 2.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                //Gets the panel children
                var currentPanelChildren = (Visual)VisualTreeHelper.GetChild(element, i);
                if (IsPanel(currentPanelChildren as FrameworkElement))
                {
                    result += GetPanelChildrenWidth(currentPanelChildren as FrameworkElement);
                    result += (currentPanelChildren as FrameworkElement).Margin.Left + (currentPanelChildren as FrameworkElement).Margin.Right; //for the margins

                }
                else
                {
                    var childControl = currentPanelChildren as FrameworkElement;
                    // If the child is not a panel, add its width to the total width
                    if (childControl != null && !(childControl is CollapsibleDocumentViewerBar) &&
                        !(childControl is SearchTextBox))
                    {
                        // Example: buttons 40 and 60 wide, plus an inner StackPanel with margins 4
                        // and 4 holding a 30-wide button, sum to 42 + 62 + (32 + 8) = 144.
                        result += childControl.ActualWidth + 2;
                        //for border and padding
                    }
                }
            }

            return result;
        }

        private void CollapseControl<T>(Grid parent, bool toCollapse, string controlName) where T : FrameworkElement
        {
            // If no element with this name and type is found, visibility is left unchanged.
            FrameworkElement control = FindChildControl<T>(parent, controlName);
            if (control == null)
            {
                return;
            }

            if (toCollapse)
            {
                control.Visibility = Visibility.Collapsed;
            }
            else
            {
                control.Visibility = Visibility.Visible;
            }


        }
        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// T whose Name equals controlName, or null.
        /// </summary>
        public FrameworkElement FindChildControl<T>(DependencyObject parent, string controlName) where T : FrameworkElement
        {
            if (parent == null)
                return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var typedChild = child as T;
                if (typedChild != null && typedChild.Name == controlName)
                {
                    return typedChild;
                }

                // Recursively search within the child's visual tree
                var result = FindChildControl<T>(child, controlName);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }


}
