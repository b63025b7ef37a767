/*
 * Child window that the user moves by pressing the left mouse button anywhere on it. It shows a
 * move cursor while the pointer is over it and raises a callback once each drag ends.
 */
using ObreLix.Interfaces;
using System;
using System.Windows;
using System.Windows.Input;

namespace ObreLix.Resources.CustomComponents
{
    public class DraggableWhitespaceWindow : ChildWindow
    {
        private Cursor DragCursor;
        public Action OnDragged { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            MouseDown += DragOnWhiteSpace;
            DragCursor = Cursors.SizeAll;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The handler is detached before the base class activates the owner.
            MouseDown -= DragOnWhiteSpace;
            base.OnClosing(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            Cursor = DragCursor;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = DragCursor;
        }

        private void DragOnWhiteSpace(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Cursor = DragCursor;
                // DragMove returns only after the button is released, so OnDragged runs once per
                // completed drag.
                DragMove();
                OnDragged?.Invoke();
            }
        }
    }
}
