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
    public CustomTickmarksFlyout()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Makes the flyout close as soon as another window takes activation, such as when the user
    /// clicks elsewhere.
    /// </summary>
    protected override void OnDeactivated( EventArgs eventArgs)
    {
      // The base call runs first so that deactivation handlers still see an open window.
      base.OnDeactivated( eventArgs );
      Close();
    }
  }
}
