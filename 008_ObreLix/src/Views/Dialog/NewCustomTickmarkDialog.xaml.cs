/*
 * A child window whose content is loaded from its XAML by InitializeComponent; it adds no code of
 * its own.
 */
using ObreLix.Resources.CustomComponents;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Views.Dialog
{
    /// <summary>
    /// Interaction logic for NewCustomTickmarkDialog.xaml
    /// </summary>
    public partial class NewCustomTickmarkDialog : ChildWindow
    {
        public NewCustomTickmarkDialog()
        {
            InitializeComponent();
        }
    }
}
