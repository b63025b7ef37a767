using System.Threading.Tasks;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// A view model that loads its data each time it is navigated to.
    /// </summary>
    public interface IViewModel
    {
        Task Display();
    }
}
