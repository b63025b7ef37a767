namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// The window's view model, whose title each screen sets.
    /// </summary>
    public interface ISuraLinkViewModel
    {
        string WindowTitle { get; set; }
    }
}
