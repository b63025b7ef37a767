namespace QualeZo.Services.License.Models
{
    /// <summary>
    /// Information about the JS add-in a licence was obtained for; no caller reads members of it yet.
    /// </summary>
    public class JSAddinInformation
    {
    }
}
