/*
 * Holds bindable header text, message text and a visibility flag for an overlay. Each setter
 * notifies bound views through SetProperty.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class OverlayViewModel : ObservableObject
    {
        /// <summary>
        /// The header and message stay null until a caller sets them.
        /// </summary>
        private string overlayHeader;
        public string OverlayHeader
        {
            get
            {
                return overlayHeader;
            }

            set
            {
                SetProperty(ref overlayHeader, value);
            }
        }

        private string overlayMessage;
        public string OverlayMessage
        {
            get
            {
                return overlayMessage;
            }

            set
            {
                SetProperty(ref overlayMessage, value);
            }
        }

        /// <summary>
        /// Starts as false, so the overlay is hidden until it is explicitly shown.
        /// </summary>
        private bool isOverlayVisible;
        public bool IsOverlayVisible
        {
            get 
            { 
                return isOverlayVisible; 
            }
            
            set 
            {
                SetProperty(ref isOverlayVisible, value);
            }
        }
    }
}
