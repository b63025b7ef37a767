namespace ObreLix.Models.Enum
{
    /// <summary>
    /// Modifier key state passed from the document viewer to its view model.
    /// </summary>
    public enum KeyEvents
    {
        None,
        Ctrl
    }
}
