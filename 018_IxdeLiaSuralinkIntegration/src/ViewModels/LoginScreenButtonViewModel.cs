/*
 * Bindable state for one login screen button: its text, its async command, and whether it is
 * enabled, visible and styled as primary. LoginViewModel builds four of these, matches them by
 * their Content text to choose which to show, and each setter raises change notification through
 * SetProperty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class LoginScreenButtonViewModel : ObservableObject
    {
        private string content;
        public string Content
        {
            get
            {
                return content;
            }

            set
            {
                SetProperty(ref content, value);
            }
        }

        private IAsyncRelayCommand command;
        public IAsyncRelayCommand Command
        {
            get
            {
                return command;
            }

            set
            {
                SetProperty(ref command, value);
            }
        }

        /// <summary>
        /// Enabled by default, so only buttons whose owner turns this off start disabled.
        /// </summary>
        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                SetProperty(ref isEnabled, value);
            }
        }

        /// <summary>
        /// Left false by default, so a button stays hidden until its owner shows it.
        /// </summary>
        private bool isVisible;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        /// <summary>
        /// Primary by default; a secondary button must set this to false.
        /// </summary>
        private bool isPrimary = true;
        public bool IsPrimary
        {
            get
            {
                return isPrimary;
            }

            set
            {
                SetProperty(ref isPrimary, value);
            }
        }
    }
}
