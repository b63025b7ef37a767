namespace ObreLix.UMS.ApiClient.Models
{
    /// <summary>
    /// Kind of failure of a call to the sign-in or licence server; None means success.
    /// </summary>
    public enum ErrorType
    {
        None,
        Application,
        Network,
        Server,
        Unauthorized
    }
}
