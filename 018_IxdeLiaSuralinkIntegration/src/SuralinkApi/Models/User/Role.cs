namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User
{
    /// <summary>
    /// A firm user's role; only Admin skips the per-engagement access check.
    /// </summary>
    public enum Role
    {
        User,
        Admin
    }
}
