using System.Threading.Tasks;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Supplied by the host: the e-mail of its signed-in user and signing that user out.
    /// </summary>
    public interface ISuralinkUserManager
    {
        string GetEmail();

        Task SignOut();
    }
}
