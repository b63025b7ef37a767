/*
 * Lets an owner supply the command that closes a view model's dialog.
 */
using System.Windows.Input;

namespace CylaNix.UI.Infrastructure
{
    public interface IClosableViewModel
    { 
        ICommand CloseCommand { get; set; }
    }
}
