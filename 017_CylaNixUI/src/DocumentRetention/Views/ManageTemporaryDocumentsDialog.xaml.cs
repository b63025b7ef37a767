using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CylaNix.UI.DocumentRetention.ViewModels;

namespace CylaNix.UI.DocumentRetention.Views
{
    [ExcludeFromCodeCoverage]
    public partial class ManageTemporaryDocumentsDialog : Window
    {
        /// <summary>
        /// The dialog is the owner that closes itself through the view model's CloseCommand.
        /// </summary>
        public ManageTemporaryDocumentsDialog(ManageTemporaryDocumentsDialogViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseCommand = new RelayCommand(Close);
            DataContext = viewModel;
        }
    }
}
