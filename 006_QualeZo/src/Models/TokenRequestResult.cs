namespace QualeZo.Models
{
    /// <summary>
    /// Outcome of an ISignInService sign-in or refresh; no caller reads members of it yet.
    /// </summary>
    public class TokenRequestResult
    {
    }
}
