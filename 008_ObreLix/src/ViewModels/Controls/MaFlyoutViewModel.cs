/*
 * Backs a review flyout that adds an edit-calculation action to the base FlyoutViewModel. The
 * constructor passes the shared flyout inputs to the base class, keeps the event handler, wires
 * EditCalculation and then picks the correction button label from the ReviewItem. Running the
 * command does no editing itself; it publishes an ExecuteEditCalculation event for subscribers to
 * handle.
 */
using CommunityToolkit.Mvvm.Input;
using QualeZo.Models;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services.Logging;

using System.Windows.Input;

namespace ObreLix.ViewModels.Controls
{
    public class MaFlyoutViewModel : FlyoutViewModel
    {
        private readonly IObservableEventHandler observableEventHandler;

        public ICommand EditCalculation { get; set; }

        public MaFlyoutViewModel(ReviewItem _reviewItem, ITickmarkStampService _tickmarkStampService, FlyoutLocation _flyoutPosition,
            ILogger _logger, bool _isReadonly, IObservableEventHandler _observableEventHandler)
            : base(_reviewItem, _tickmarkStampService, _flyoutPosition, _logger, _isReadonly)
        {
            this.observableEventHandler = _observableEventHandler;
            EditCalculation = new RelayCommand(StartEditCalculation);
            // The label is chosen only here, from the item's state at construction.
            SetMaCorrectionButtonText();
        }

        private void StartEditCalculation()
        {
            observableEventHandler.Notify(EventSequence.OnNext, EventType.ExecuteEditCalculation);
        }

        private void SetMaCorrectionButtonText()
        {
            // Branches are tried in order, so Status None wins first: even a comment whose status
            // is None gets the create-suggestion label. A null item or a comment gets an empty
            // label, and every other item gets edit calculation.
            if (this.ReviewItem != null && this.ReviewItem.Status == ReviewStatus.None)
            {
                this.MaCorrectionButtonText = Properties.Resources.Flyout_CreateSuggestion;
            }
            else if (this.ReviewItem != null && ReviewItemExtensions.IsSuggestion(this.ReviewItem) && !ReviewItemExtensions.IsComment(this.ReviewItem))
            {
                this.MaCorrectionButtonText = Properties.Resources.Flyout_EditCalculation;
            }
            else if (this.ReviewItem == null || (this.ReviewItem != null && ReviewItemExtensions.IsComment(this.ReviewItem)))
            {
                this.MaCorrectionButtonText = string.Empty;
            }
            else
            {
                this.MaCorrectionButtonText = Properties.Resources.Flyout_EditCalculation;
            }
        }
    }
}
