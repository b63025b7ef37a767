/*
 * Attached properties that let items be rearranged by dragging a floating ghost. Each item opts in
 * with AllowRearrange and names a shared GhostParent, and all drag state (IsDragging, DragItem,
 * DropTarget, the GhostItemGrid and RearrangeCommand) is read from and written to that parent. A
 * left single click marks the drag, stores the item's DataContext as both drag item and target,
 * captures the mouse and shows the ghost. Moving over items retargets the drag, and a release runs
 * the command and clears the state. Assigning GhostPopup also hooks the parent's own MouseUp, so a
 * release away from any item still ends the drag.
 */
using System.Windows;
using System.Windows.Input;
using IxdeLia.Wpf.Common.Extensions;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.Wpf.CustomControls.ControlBehaviors
{
    public class ListRearrangeBehavior
    {
        public static readonly int GhostBorderThickness = 4;

        #region Dependency Properties

        /// <summary>
        /// Set on each item. The change callback fires only when the value actually changes, so
        /// setting true twice does not subscribe the handlers twice.
        /// </summary>
        public static readonly DependencyProperty AllowRearrangeProperty = DependencyProperty.RegisterAttached("AllowRearrange", typeof(bool), typeof(ListRearrangeBehavior), new PropertyMetadata(false, OnAllowRearrangeChange));
        /// <summary>
        /// Set on the ghost parent. Assigning it hooks the parent's MouseUp, and clearing it
        /// unhooks that handler.
        /// </summary>
        public static readonly DependencyProperty GhostPopupProperty = DependencyProperty.RegisterAttached("GhostPopup", typeof(GhostItemGrid), typeof(ListRearrangeBehavior), new UIPropertyMetadata(null, OnGhostPopupChange));
        /// <summary>
        /// Set on each item. Without it every item handler returns at once and no drag starts.
        /// </summary>
        public static readonly DependencyProperty GhostParentProperty = DependencyProperty.RegisterAttached("GhostParent", typeof(FrameworkElement), typeof(ListRearrangeBehavior), new UIPropertyMetadata(null));
        /// <summary>
        /// Executed with a null parameter, so the command has to get the moved item and its target
        /// elsewhere, such as from the two-way DragItem and DropTarget values on the ghost parent.
        /// </summary>
        public static readonly DependencyProperty RearrangeCommandProperty = DependencyProperty.RegisterAttached("RearrangeCommand", typeof(ICommand), typeof(ListRearrangeBehavior), new PropertyMetadata(null));
        /// <summary>
        /// DragItem and DropTarget bind two-way by default, so a bound source sees each DataContext
        /// as it is written.
        /// </summary>
        public static readonly DependencyProperty DragItemProperty = DependencyProperty.RegisterAttached("DragItem", typeof(object), typeof(ListRearrangeBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropTargetProperty = DependencyProperty.RegisterAttached("DropTarget", typeof(object), typeof(ListRearrangeBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.RegisterAttached("IsDragging", typeof(bool), typeof(ListRearrangeBehavior), new PropertyMetadata(false));

        public static void SetIsDragging(DependencyObject element, bool value)
        {
            element.SetValue(IsDraggingProperty, value);
        }

        public static bool GetIsDragging(DependencyObject element)
        {
            return (bool)element.GetValue(IsDraggingProperty);
        }

        public static void SetDropTarget(DependencyObject element, object value)
        {
            element.SetValue(DropTargetProperty, value);
        }

        public static object GetDropTarget(DependencyObject element)
        {
            return element.GetValue(DropTargetProperty);
        }

        public static void SetDragItem(DependencyObject element, object value)
        {
            element.SetValue(DragItemProperty, value);
        }

        public static object GetDragItem(DependencyObject element)
        {
            return element.GetValue(DragItemProperty);
        }

        public static bool GetAllowRearrange(DependencyObject element)
        {
            return (bool)element.GetValue(AllowRearrangeProperty);
        }

        public static void SetAllowRearrange(DependencyObject element, bool value)
        {
            element.SetValue(AllowRearrangeProperty, value);
        }

        public static GhostItemGrid GetGhostPopup(DependencyObject element)
        {
            return (GhostItemGrid)element.GetValue(GhostPopupProperty);
        }

        public static void SetGhostPopup(DependencyObject element, GhostItemGrid value)
        {
            element.SetValue(GhostPopupProperty, value);
        }

        public static FrameworkElement GetGhostParent(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(GhostParentProperty);
        }

        public static void SetGhostParent(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(GhostParentProperty, value);
        }

        public static ICommand GetRearrangeCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(RearrangeCommandProperty);
        }

        public static void SetRearrangeCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(RearrangeCommandProperty, value);
        }

        /// <summary>
        /// The work runs inside ExceptionWrapper.Wrap, tagged with the method name, as do all the
        /// handlers below.
        /// </summary>
        private static void OnGhostPopupChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    if (d is not FrameworkElement frameworkElement)
                    {
                        return;
                    }

                    if (e.NewValue == null)
                    {
                        frameworkElement.MouseUp -= FrameworkElementOnMouseUp;
                        return;
                    }

                    frameworkElement.MouseUp += FrameworkElementOnMouseUp;
                },
                nameof(OnGhostPopupChange));
        }

        /// <summary>
        /// Each item gets three handlers, and the false branch removes exactly the same three, so
        /// switching AllowRearrange off detaches the item fully.
        /// </summary>
        private static void OnAllowRearrangeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    if (d is not UIElement uiElement)
                    {
                        return;
                    }

                    if ((bool)e.NewValue)
                    {
                        uiElement.MouseMove += FrameworkElementOnMouseMove;
                        uiElement.MouseDown += ItemListOnMouseDown;
                        uiElement.MouseUp += ItemListOnMouseUp;
                    }
                    else
                    {
                        uiElement.MouseMove -= FrameworkElementOnMouseMove;
                        uiElement.MouseDown -= ItemListOnMouseDown;
                        uiElement.MouseUp -= ItemListOnMouseUp;
                    }
                },
                nameof(OnAllowRearrangeChange));
        }

        private static void ItemListOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // Only a left-button single click starts a drag. A double click arrives with
                // ClickCount 2 and is ignored.
                if (e.ChangedButton != MouseButton.Left || e.ClickCount != 1)
                {
                    return;
                }

                if (sender is not FrameworkElement frameworkElement)
                {
                    return;
                }

                FrameworkElement ghostParent = GetGhostParent(frameworkElement);

                if (ghostParent == null)
                {
                    return;
                }

                GhostItemGrid ghostItemGrid = GetGhostPopup(ghostParent);

                // The drag flag and both values are set even when no ghost popup exists, but the
                // capture, the ghost and the cursor change only happen when one does.
                SetIsDragging(ghostParent, true);
                SetDragItem(ghostParent, frameworkElement.DataContext);
                // The target starts as the dragged item itself, so a release without passing over
                // another item gives the same object for both.
                SetDropTarget(ghostParent, frameworkElement.DataContext);

                if (ghostItemGrid == null)
                {
                    return;
                }

                // SubTree capture sends mouse input to the parent while the pointer is outside it,
                // and normal hit testing applies inside, so items still receive moves and the
                // release.
                Mouse.Capture(ghostParent, CaptureMode.SubTree);
                ghostItemGrid.Show(e, frameworkElement, ghostParent);
                Mouse.OverrideCursor = CustomCursorExtension.GetCursor(CustomCursor.DragDropDragCursor);
            }, nameof(ItemListOnMouseDown));
        }

        private static void FrameworkElementOnMouseMove(object sender, MouseEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                if (sender is not FrameworkElement frameworkElement)
                {
                    return;
                }

                var ghostParent = GetGhostParent(frameworkElement);

                if (ghostParent == null)
                {
                    return;
                }

                var ghostItemGrid = GetGhostPopup(ghostParent);

                if (ghostItemGrid == null)
                {
                    return;
                }

                var isDragging = GetIsDragging(ghostParent);

                // Moves count only while the left button is held and the parent is marked as
                // dragging. Each move over an item makes that item's DataContext the target, so
                // the last item hovered is the target.
                if (e.LeftButton == MouseButtonState.Pressed && isDragging)
                {
                    ghostItemGrid.Move(e, ghostParent);
                    SetDropTarget(ghostParent, frameworkElement.DataContext);
                }
            },
            nameof(FrameworkElementOnMouseMove));
        }

        private static void ItemListOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                if (sender is not FrameworkElement frameworkElement)
                {
                    return;
                }

                var ghostParent = GetGhostParent(frameworkElement);

                if (ghostParent == null)
                {
                    return;
                }

                var ghostItemGrid = GetGhostPopup(ghostParent);
                if (ghostItemGrid == null)
                {
                    return;
                }

                // The ghost is hidden first. The command then runs while IsDragging and the
                // capture are still in place, and only after that is the state cleared.
                ghostItemGrid.Hide();
                if (GetIsDragging(ghostParent))
                {
                    GetRearrangeCommand(ghostParent)?.Execute(null);
                }

                // When the item sits inside the ghost parent, MouseUp bubbles from the item first,
                // which runs the command and clears IsDragging. The parent's handler then skips
                // the command and only nulls DragItem and DropTarget.
                ClearDraggingState(ghostParent);
            }, nameof(ItemListOnMouseUp));
        }

        private static void FrameworkElementOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                if (sender is not FrameworkElement frameworkElement)
                {
                    return;
                }

                // Releasing on the parent clears both drag values and, if a drag is still active,
                // runs the command, so the command sees null item and target.
                SetDropTarget(frameworkElement, null);
                SetDragItem(frameworkElement, null);
                if (GetIsDragging(frameworkElement))
                {
                    GetRearrangeCommand(frameworkElement)?.Execute(null);
                }
                GetGhostPopup(frameworkElement)?.Hide();
                ClearDraggingState(frameworkElement);
            }, nameof(FrameworkElementOnMouseUp));
        }

        /// <summary>
        /// Undoes the capture, the drag flag and the cursor override set on mouse down. DragItem
        /// and DropTarget are left as they are.
        /// </summary>
        private static void ClearDraggingState(FrameworkElement frameworkElement)
        {
            frameworkElement.ReleaseMouseCapture();
            SetIsDragging(frameworkElement, false);
            // OverrideCursor applies to the whole application, so setting it to null restores each
            // element's own cursor.
            Mouse.OverrideCursor = null;
        }

        #endregion Event Handlers
    }
}
