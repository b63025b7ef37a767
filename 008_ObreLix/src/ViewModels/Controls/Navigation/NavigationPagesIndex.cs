namespace ObreLix.ViewModels.Controls.Navigation
{
    /// <summary>
    /// Tab index of the review test pages; None (-1) means no page is selected.
    /// </summary>
    public enum NavigationPagesIndex
    {
        None = -1,
        Ma,
        Ic,
        Py,
        Vc
    }
}
