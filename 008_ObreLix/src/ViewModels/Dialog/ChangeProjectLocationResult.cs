namespace ObreLix.ViewModels.Dialog
{
    /// <summary>
    /// Outcome of the change project location dialog.
    /// </summary>
    public enum ChangeProjectLocationResult
    {
        Cancelled,
        ChangeLocation,
        ForceQuit,
        NoLocationSet
    }
}
