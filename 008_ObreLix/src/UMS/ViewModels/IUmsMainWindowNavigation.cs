using ObreLix.MainWindow.Services;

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
