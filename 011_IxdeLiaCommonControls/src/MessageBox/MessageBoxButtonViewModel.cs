using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.CommonControls.MessageBox
{
    /// <summary>
    /// Viewmodel-class 
    /// </summary>
    public class MessageBoxButtonViewModel : ObservableObject
    {
        /// <summary>
        /// This parameter specifies the text show on a buttons
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// This parameter specifies if this button is a cancel -
        /// button and clicking it, (or pressing Esc)
        /// will cancel the import
        /// </summary>
        public bool IsCancel { get; }

        /// <summary>
        /// This parameter specifies which button is the default button
        /// User pressing Enter will automatically press this button
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// This parameter specifies which button is the delete button
        /// Delete button will be separate and will be positioned on the right
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// Type of this button, generated automatically
        /// </summary>
        public MessageBoxButtonType ButtonType { get; }

        /// <summary>
        /// IsCancel and ButtonType are fixed once the button is built; IsDefault and IsDelete can
        /// still be set afterwards. The constructor does not check that only one button is the
        /// default or the cancel button.
        /// </summary>
        public MessageBoxButtonViewModel(MessageBoxButtonType buttonType, string text, bool isCancel, bool isDefault, bool isDelete)
        {
            this.ButtonType = buttonType;
            this.Text = text;
            this.IsCancel = isCancel;
            this.IsDefault = isDefault;
            this.IsDelete = isDelete;
        }
    }
}
