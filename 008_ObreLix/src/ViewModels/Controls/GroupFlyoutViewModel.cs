using System.Windows.Input;
using QualeZo.Extensions;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// Flyout state for a group of checkmarks: accepted or declined, orientation, and the stamp
    /// text that goes with them. IsUpdated tells callers whether the user changed anything after
    /// construction.
    /// </summary>
    public class GroupFlyoutViewModel : ObservableObject
    {
        #region Read-only

        private readonly ILogger logger;
        private readonly ITickmarkStampService tickmarkStampService;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        public ReviewOrientation Orientation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether it is updated.
        /// </summary>
        public bool IsUpdated { get; private set; }

        private string declinedStampText;
        /// <summary>
        /// Gets or sets the text of the declined tickmark stamp.
        /// </summary>
        public string DeclinedStampText
        {
            get { return declinedStampText; }
            set { SetProperty(ref declinedStampText, value); }
        }

        private string acceptedStampText;
        /// <summary>
        /// Gets or sets the text of the accepted tickmark stamp.
        /// </summary>
        public string AcceptedStampText
        {
            get { return acceptedStampText; }
            set { SetProperty(ref acceptedStampText, value); }
        }

        /// <summary>
        /// Gets or sets the stamp text.
        /// </summary>
        public string StampText { get; set; }

        private bool correctSelected;
        /// <summary>
        /// Gets or sets a value indicating whether the correct is selected.
        /// </summary>
        public bool CorrectSelected
        {
            get { return correctSelected; }
            set { SetProperty(ref correctSelected, value); }
        }

        private bool incorrectSelected;
        /// <summary>
        /// Gets or sets a value indicating whether the incorrect is selected.
        /// </summary>
        public bool IncorrectSelected
        {
            get { return incorrectSelected; }
            set { SetProperty(ref incorrectSelected, value); }
        }

        private bool showRotateButton;

        /// <summary>
        /// Gets or set whether tickmark rotation button must be shown.
        /// </summary>
        public bool ShowRotateButton
        {
            get { return showRotateButton; }
            set { SetProperty(ref showRotateButton, value); }
        }
        #endregion

        #region Bindable Commands

        private ICommand setIncorrectTickmark;

        /// <summary>
        /// Gets the incorrect tickmark command.
        /// </summary>
        public ICommand SetIncorrectTickmark
        {
            get
            {
                if (setIncorrectTickmark == null)
                {
                    setIncorrectTickmark = new RelayCommand(() =>
                    {
                        IncorrectSelected = true;
                        CorrectSelected = false;
                        StampText = DeclinedStampText;
                        IsUpdated = true;

                        // The "$" inside the interpolated string is written out literally, so the
                        // message reads like "Executed $SetIncorrectTickmark action.".
                        logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(SetIncorrectTickmark)} action."));
                    });
                }

                return setIncorrectTickmark;
            }
        }

        private ICommand setCorrectTickmark;

        /// <summary>
        /// Gets the correct tickmark command.
        /// </summary>
        public ICommand SetCorrectTickmark
        {
            get
            {
                if (setCorrectTickmark == null)
                {
                    setCorrectTickmark = new RelayCommand(() =>
                    {
                        IncorrectSelected = false;
                        CorrectSelected = true;
                        StampText = AcceptedStampText;
                        IsUpdated = true;

                        logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(SetCorrectTickmark)} action."));
                    });
                }

                return setCorrectTickmark;
            }
        }

        private ICommand rotateTickmark;

        /// <summary>
        /// Gets the rotate tickmark command.
        /// </summary>
        public ICommand RotateTickmark
        {
            get
            {
                if (rotateTickmark == null)
                {
                    rotateTickmark = new RelayCommand(() =>
                    {
                        // The orientation changes first so the stamp texts that follow are looked
                        // up for the new orientation.
                        Orientation = Orientation.RotateCounterClockwise();
                        SetTickmarkStampText(ReviewType.MathematicalAccuracy, Orientation);
                        // Each selection gets its own verdict's text for the new orientation, as
                        // its command sets it. With neither selected, StampText keeps its previous
                        // value.
                        if (IncorrectSelected)
                        {
                            StampText = DeclinedStampText;
                        }

                        if (CorrectSelected)
                        {
                            StampText = AcceptedStampText;
                        }

                        IsUpdated = true;
                        logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(RotateTickmark)} action."));
                    });
                }

                return rotateTickmark;
            }
        }

        /// <summary>
        /// Gets or sets the remove all command.
        /// Command implementation is not in viewmodel as it detonates PDF serialization.
        /// </summary>
        public ICommand removeAll;

        /// <summary>
        /// Gets the remove all command.
        /// </summary>
        public ICommand RemoveAll
        {
            get { return this.removeAll; }
            set { SetProperty(ref this.removeAll, value); }
        }

        /// <summary>
        /// Gets or sets the close command.
        /// Command implementation is not in viewmodel as it detonates PDF serialization.
        /// </summary>
        public ICommand closeWindow;

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseWindow
        {
            get { return this.closeWindow; }
            set { SetProperty(ref this.closeWindow, value); }
        }
        #endregion

        #region Methods

        public GroupFlyoutViewModel(ITickmarkStampService _tickmarkStampService, ReviewStatus _status, ReviewType _type, ReviewOrientation _orientation, ILogger _logger)
        {
            this.tickmarkStampService = _tickmarkStampService;
            logger = _logger;
            // At this point the stamp texts are not loaded yet, so the commands set StampText to
            // null. They also set IsUpdated, which is why it is reset below.
            if (_status == ReviewStatus.Accepted)
            {
                SetCorrectTickmark.Execute(null);
            }

            if (_status == ReviewStatus.Declined)
            {
                SetIncorrectTickmark.Execute(null);
            }

            // Reset so the initial status alone does not count as a user change.
            IsUpdated = false;
            if (_type == ReviewType.MathematicalAccuracy)
            {
                // MA marks without a shared direction get no rotate button. Any type other than
                // MA also leaves the button hidden.
                ShowRotateButton = _orientation != ReviewOrientation.None;
            }

            // Without the rotate button the orientation is forced to None, whatever was
            // passed in.
            Orientation = ShowRotateButton ? _orientation : ReviewOrientation.None;

            this.SetTickmarkStampText(_type, Orientation);
        }

        private void SetTickmarkStampText(ReviewType reviewType, ReviewOrientation orientation)
        {
            // The Resolved stamp supplies the accepted text and the Declined stamp the declined
            // text; the local variable names in this method do not follow that pairing.
            var stampInfo = tickmarkStampService.GetStampByReviewParams(reviewType, ReviewStatus.Accepted, orientation);
            var acceptedStampInfo = tickmarkStampService.GetStampByReviewParams(reviewType, ReviewStatus.Declined, orientation);

            this.AcceptedStampText = stampInfo.Text;
            this.DeclinedStampText = acceptedStampInfo.Text;
        }
        #endregion
    }
}
