namespace IxdeLia.CommonControls.MessageBox
{
    /// <summary>
    /// Enum that contains the type of clicked buttons,
    /// Every time a button is clicked, we will have a new instance with the clicked button
    /// </summary>
    public enum MessageBoxButtonType
    {
        /// <summary>
        /// Ok is the first value and therefore the default, which becomes MessageBoxWindow.Result
        /// when no button was pressed.
        /// </summary>
        Ok,
        Cancel,
        Yes,
        No,
        Retry,
        Reimport,
        Delete,
        CustomPrimaryButton,
        CustomSecondaryButton,
        CustomDeleteButton
    }
}
