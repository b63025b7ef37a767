using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.UMS.Views;
using ObreLix.ViewModels;

namespace ObreLix.UMS.ViewModels
{
    /// <summary>
    /// Contract of <see cref="UmsMainWindowNavigation"/>.
    /// </summary>
    public interface IUmsMainWindowNavigation : IMainWindowNavigation
    {
        void ShowLoginWebView();
    }
}
