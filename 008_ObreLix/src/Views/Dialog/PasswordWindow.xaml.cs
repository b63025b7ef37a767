/*
 * A CenterChildWindow whose content comes from its XAML through InitializeComponent; it adds no
 * further code.
 */
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Styles.Common;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
  /// <summary>
  /// Interaction logic for PasswordWindow.xaml
  /// </summary>
  public partial class PasswordWindow : CenterChildWindow
  {
    public PasswordWindow()

    {
      InitializeComponent();
    }
  }
}
