/*
 * A borderless window, 500 wide, that can be dragged by pressing the left mouse button anywhere on
 * it. A WindowChrome with zero caption height and zero resize border removes the system title
 * area.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using Common.Helpers;

public class IxdeLiaDialog : Window
{
    public IxdeLiaDialog()
    {
        MouseDown += IxdeLiaDialog_OnMouseDown;
        Width = 500;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.CanResize;
        WindowChrome.SetWindowChrome(
            this, 
            new WindowChrome
            {
                ResizeBorderThickness = new Thickness(0),
                CaptionHeight = 0
            }
        );
    }
    
    void IxdeLiaDialog_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        ExceptionWrapper.Wrap(() => 
        {
            // DragMove needs the left button held down, so presses of other buttons are skipped.
            // The call runs inside ExceptionWrapper.Wrap, tagged with this handler's name.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }, 
        nameof(IxdeLiaDialog_OnMouseDown));
    }
}
