using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Switches the window's screen and closes the window.
    /// </summary>
    public interface INavigationService
    {
        Task Navigate<T>() where T : ObservableObject, IViewModel;

        void Close();
    }
}
