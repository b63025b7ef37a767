namespace ObreLix.ViewModels.Dialog
{
    /// <summary>
    /// Outcome of the change project location dialog; NoLocationSet (the default) means the dialog
    /// closed without any choice.
    /// </summary>
    public enum ChangeProjectLocationResult
    {
        NoLocationSet,
        Cancelled,
        ChangeLocation,
        ForceQuit
    }
}
