using System;
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Styles.Common;
using ObreLix.ViewModels;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Controls
{
  /// <summary>
  /// Interaction logic for CustomTickmarksFlyout.xaml
  /// </summary>
  public partial class CustomTickmarksFlyout : ChildWindow
  {
    private bool isClosing;

    public CustomTickmarksFlyout()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Marks the flyout as closing before ChildWindow activates the owner, which deactivates
    /// the flyout while it closes.
    /// </summary>
    protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
    {
      isClosing = true;
      base.OnClosing( e );
    }

    /// <summary>
    /// Makes the flyout close as soon as another window takes activation, such as when the user
    /// clicks elsewhere.
    /// </summary>
    protected override void OnDeactivated( EventArgs eventArgs)
    {
      // The base call runs first so that deactivation handlers still see an open window.
      base.OnDeactivated( eventArgs );
      if( !isClosing )
      {
        Close();
      }
    }
  }
}
