namespace QualeZo.Services.License.Models
{
    /// <summary>
    /// Information carried along with a licence beside its token; no caller reads members of it yet.
    /// </summary>
    public class LicenseExtraInformation
    {
    }
}
