/*
 * Holds bindable state for a custom-tickmark flyout: the list of tickmarks, the selected one and
 * three commands, all assigned from outside. Each property raises change notification through
 * SetProperty only when the new value differs from the old one.
 */
using ObreLix.Models;
using QualeZo.Models;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ObreLix.ViewModels.Controls
{
    public class CustomTickmarksFlyoutViewModel : ObservableObject
    {
        private List<TickmarkStampInfo> customTickmarks;
        private TickmarkStampInfo selectedTickmark;
        /// <summary>
        /// These command fields are public, so assigning them directly skips the change
        /// notification that the matching properties raise.
        /// </summary>
        public ICommand addCustomTickmark;
        public RelayCommand<TickmarkStampInfo> deleteCustomTickmark;
        public RelayCommand<TickmarkStampInfo> changeItemStatus;
        /// <summary>
        /// Notifies only when a different list is assigned; adding to or removing from the same
        /// List raises nothing.
        /// </summary>
        public List<TickmarkStampInfo> CustomTickmarks
        {
            get => customTickmarks;
            set 
            {
                _ = SetProperty(ref customTickmarks, value);
            }
        }
        public TickmarkStampInfo SelectedTickmark
        {
            get => selectedTickmark;
            set
            {
                _ = SetProperty(ref selectedTickmark, value);
            }
        }
        public ICommand AddCustomTickmark 
        {
            get => addCustomTickmark;
            set => SetProperty(ref addCustomTickmark, value);
        }
        public RelayCommand<TickmarkStampInfo> DeleteCustomTickmark
        {
            get => deleteCustomTickmark;
            set => SetProperty(ref deleteCustomTickmark, value);
        }
        public RelayCommand<TickmarkStampInfo> ChangeItemStatus
        {
            get => changeItemStatus;
            set => SetProperty(ref changeItemStatus, value);
        }

    }
}
