/*
 * Places an edit-calculation bar so it sits horizontally centered just above the StatementViewer
 * named "PrimaryStatementViewer" inside a Grid. Three dependency properties supply the bar, an
 * enable flag and an overlay Border. The position is recomputed on every grid size change and on
 * every visibility change of the overlay; the visibility handler is hooked once the grid has
 * loaded. Repositioning runs only while the flag is true and the overlay is Visible, and
 * exceptions raised during it are swallowed.
 */
using ObreLix.Views.Controls.DocumentViewer;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ObreLix.Resources.Behaviors
{
    public class EditCalculationOverlayBarBehavior : Behavior<Grid>
    {
        /// <summary>
        /// The bar is moved with Canvas.SetLeft and Canvas.SetTop, which take effect only when a
        /// Canvas is its layout parent.
        /// </summary>
        public static readonly DependencyProperty EditCalculationBarElementProperty =
            DependencyProperty.Register(nameof(EditCalculationBarElement), typeof(Border), typeof(EditCalculationOverlayBarBehavior),
                new PropertyMetadata(null));
        public static readonly DependencyProperty EditCalculationBarEnabledProperty =
            DependencyProperty.Register(nameof(EditCalculationBarEnabled), typeof(bool), typeof(EditCalculationOverlayBarBehavior),
                new PropertyMetadata(false));
        public static readonly DependencyProperty EditCalculationOverlayProperty =
            DependencyProperty.Register(nameof(EditCalculationOverlay), typeof(Border), typeof(EditCalculationOverlayBarBehavior),
                new PropertyMetadata(null));
        /// <summary>
        /// Filled by GetStatementViewer and then reused; while the viewer is not yet in the visual
        /// tree it stays null, so the next recalculation searches again.
        /// </summary>
        private StatementViewer MAStatementViewer;

        public Border EditCalculationBarElement
        {
            get { return (Border)GetValue(EditCalculationBarElementProperty); }
            set { SetValue(EditCalculationBarElementProperty, value); }
        }
        public bool EditCalculationBarEnabled
        {
            get { return (bool)GetValue(EditCalculationBarEnabledProperty); }
            set { SetValue(EditCalculationBarEnabledProperty, value); }
        }
        public Border EditCalculationOverlay
        {
            get { return (Border)GetValue(EditCalculationOverlayProperty); }
            set { SetValue(EditCalculationOverlayProperty, value); }
        }


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            EditCalculationOverlay.IsVisibleChanged -= EditCalculationOverlay_IsVisibleChanged;

        }

        private void EditCalculationOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RecalculatePosition();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked on Loaded rather than in OnAttached; if EditCalculationOverlay is null here,
            // the exception is swallowed and overlay visibility changes go untracked.
            try
            {
                EditCalculationOverlay.IsVisibleChanged += EditCalculationOverlay_IsVisibleChanged;
            }
            catch
            {

            }
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculatePosition();
        }
        private void RecalculatePosition()
        {
            try
            {
                // Both conditions are checked before any lookup, so a disabled or hidden bar is
                // left where it last was.
                if (EditCalculationBarEnabled && EditCalculationOverlay.Visibility == Visibility.Visible)
                {
                    GetStatementViewer();
                    SetPosition();
                }
            }
            catch { }
        }

        private void SetPosition()
        {
           

            if (MAStatementViewer != null)
            {
                // Gives the viewer's top-left corner in grid coordinates. Example: a viewer at
                // (100, 80) that is 600 wide, with a 200-wide bar, gives left = 100 + (300 - 100)
                // = 300 and top = 70.
                var relativePoint = MAStatementViewer.TransformToAncestor(AssociatedObject)
                   .Transform(new Point(0, 0));
                double left = relativePoint.X + (MAStatementViewer.ActualWidth / 2 - EditCalculationBarElement.ActualWidth * .5);
                Canvas.SetLeft(EditCalculationBarElement, left);
                Canvas.SetTop(EditCalculationBarElement, relativePoint.Y - 10);
            }
        }

        private void GetStatementViewer()
        {
            if (MAStatementViewer == null)
            {
                MAStatementViewer = FindChildByName<StatementViewer>(AssociatedObject, "PrimaryStatementViewer");
            }
        }

        private T FindChildByName<T>(DependencyObject parent, string childName) where T : FrameworkElement
        {


            if (parent == null)
                return null;


            // Each child is tested before its subtree, and the first match ends the loop; a miss
            // in a subtree resets _foundChild to null and the search moves on to the next sibling.
            T _foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var typedChild = child as T;
                if (typedChild != null && typedChild.Name == childName)
                {
                    _foundChild = typedChild;
                    break;
                }

                // Recursively search within the child's visual tree
                _foundChild = FindChildByName<T>(child, childName);
                if (_foundChild != null)
                {
                    break;
                }
            }

            return _foundChild;
        }

    }
}
