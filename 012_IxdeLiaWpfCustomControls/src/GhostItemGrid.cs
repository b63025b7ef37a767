/*
 * Draws a translucent, click-through copy of an element that follows the mouse as a drag ghost.
 * Show paints the source through a VisualBrush and records where inside it the pointer grabbed.
 * Move keeps that grab point under the pointer, and Hide collapses the ghost. Show must run before
 * Move, because Move subtracts the stored offset.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public class GhostItemGrid : Grid
{
    readonly Grid child;
    Point offset;
    
    public GhostItemGrid()
    {
        SetZIndex(this, 10);
        Opacity = 0.7;
        // With hit testing off, the ghost never takes mouse events from the elements beneath it.
        IsHitTestVisible = false;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        child = new Grid();
        Children.Add(child);
    }
    
    public void Show(MouseButtonEventArgs e, FrameworkElement ghostSource, FrameworkElement itemsElement)
    {
        Width = ghostSource.ActualWidth;
        child.Background = new VisualBrush(ghostSource)
        {
            TileMode = TileMode.None,
            Stretch = Stretch.None
        };
        Height = ghostSource.ActualHeight;
        
        offset = e.GetPosition(ghostSource);
        Move(e, itemsElement);
        Visibility = Visibility.Visible;
    }
    
    public void Move(MouseEventArgs e, FrameworkElement itemsElement)
    {
        var point = e.GetPosition(itemsElement);
        // Example: if the pointer grabbed the source at (20, 5) and is now at (200, 100) in
        // itemsElement, the margin becomes (180, 95). Left/top alignment makes that margin act as
        // the ghost's top-left position.
        point.X -= offset.X;
        point.Y -= offset.Y;
        Margin = new Thickness(point.X, point.Y, 0, 0);
    }
    
    public void Hide()
    {
        Visibility = Visibility.Collapsed;
    }
}
