/*
 * Hosts the revert-migration dialog; the constructor points the view model's CloseCommand at this
 * window's Close before binding the view model as data context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.Input;

namespace CylaNix.UI.RevertMigration
{
    [ExcludeFromCodeCoverage]
    public partial class RevertMigrationWindow : Window
    {
        public RevertMigrationWindow(RevertMigrationWindowViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseCommand = new RelayCommand(Close);
            this.DataContext = viewModel;
        }
    }
}
