/*
 * Backs the dialog that creates a custom tickmark stamp for the item type of the given ReviewItem.
 * Name and Text start with resource placeholder strings that the focus commands clear or restore.
 * Choosing a status sets the preview Color from the built-in stamp for that status. OK runs
 * IsValid, which sets the three error flags and their texts shown by the view; only when every
 * check passes is the stamp saved through the tickmark service and the window closed, otherwise it
 * stays open with the errors shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Properties;

using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ObreLix.ViewModels.Dialog
{
    public class NewCustomTickmarkDialogViewModel : ObservableObject
    {
        private readonly ITickmarkStampService tickmarkStampService;
        private readonly ReviewItem reviewItem;

        /// <summary>
        /// Each flag pairs with an error text property below. IsValid clears the flags on every
        /// run, but a text keeps its last value until overwritten, and only StatusChanged clears
        /// StatusErrorText.
        /// </summary>
        private bool nameError;
        private bool characterError;
        private bool statusError;

        private string name;
        private string text;
        private Color color;
        private ReviewStatus status;

        //constructor
        public NewCustomTickmarkDialogViewModel(ITickmarkStampService _stampService, ReviewItem _item)
        {
            tickmarkStampService = _stampService;
            reviewItem = _item;

            // Placeholders double as sentinels: IsValid treats either one left unchanged as
            // missing input.
            Name = Properties.Resources.CustomTickmark_SpecifyTickmarkName;
            Text = Properties.Resources.CustomTickmark_Tickmark_DefaultText;
        }

        public bool NameError
        {
            get => nameError;
            set => SetProperty(ref nameError, value);
        }

        public string NameErrorText
        {
            get => nameErrorText;
            set => SetProperty(ref nameErrorText, value);
        }

        public bool CharacterError
        {
            get => characterError;
            set => SetProperty(ref characterError, value);
        }

        public string CharacterErrorText
        {
            get => characterErrorText;
            set => SetProperty(ref characterErrorText, value);
        }

        public bool StatusError
        {
            get => statusError;
            set => SetProperty(ref statusError, value);
        }

        public string StatusErrorText
        {
            get => typeErrorText;
            set => SetProperty(ref typeErrorText, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Text
        {
            get => text;

            set => SetProperty(ref text, value);
        }

        public Color Color
        {
            get => color;
            set => SetProperty(ref color, value);
        }

        public ReviewStatus Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        /// <summary>
        /// Backing fields for the error texts, declared after the properties that use them; they
        /// start empty.
        /// </summary>
        private string nameErrorText = string.Empty;
        private string characterErrorText = string.Empty;
        private string typeErrorText = string.Empty;

        // commands and event handlers
        private ICommand okClicked;

        /// <summary>
        /// Nothing is saved or closed when validation fails; the error properties set by IsValid
        /// explain why.
        /// </summary>
        public ICommand OkClicked => okClicked ?? (okClicked = new RelayCommand<Window>(window =>
        {
            if (IsValid())
            {
                Save();
                Close(window);
            }
        }));

        private ICommand cancelClicked;

        public ICommand CancelClicked => cancelClicked ?? (cancelClicked = new RelayCommand<Window>(window =>
        {
            Close(window);
        }));

        private ICommand statusChanged;

        /// <summary>
        /// Picking a status also refreshes the preview colour and clears any earlier status error
        /// at once, without waiting for the next OK.
        /// </summary>
        public ICommand StatusChanged => statusChanged ?? (statusChanged = new RelayCommand<ReviewStatus>(reviewStatus =>
        {
            Status = reviewStatus;
            SetStampPreviewColor();
            StatusError = false;
            StatusErrorText = string.Empty;
        }));

        private ICommand titleInputFocusChanged;

        public ICommand TitleInputFocusChanged => titleInputFocusChanged ?? (titleInputFocusChanged = new RelayCommand<bool>(gotFocus =>
        {
            // On losing focus, a name still equal to the placeholder becomes empty; on gaining
            // focus, a blank name gets the placeholder back.
            if (!gotFocus && Name == Properties.Resources.CustomTickmark_SpecifyTickmarkName)
            {
                Name = string.Empty;
            }
            else if (gotFocus && string.IsNullOrWhiteSpace(Name))
            {
                Name = Properties.Resources.CustomTickmark_SpecifyTickmarkName;
            }
        }));

        private ICommand charactersInputFocusChanged;

        public ICommand CharactersInputFocusChanged => charactersInputFocusChanged ?? (charactersInputFocusChanged = new RelayCommand<bool>(gotFocus =>
        {
            // Same placeholder handling as the name field, using the default tickmark text.
            if (!gotFocus && Text == Properties.Resources.CustomTickmark_Tickmark_DefaultText)
            {
                Text = string.Empty;
            }
            else if (gotFocus && string.IsNullOrWhiteSpace(Text))
            {
                Text = Properties.Resources.CustomTickmark_Tickmark_DefaultText;
            }
        }));

        // helpers
        private bool IsValid()
        {
            // Flags are reset first so errors from an earlier attempt do not linger once the input
            // is fixed.
            NameError = false;
            CharacterError = false;
            StatusError = false;

            // The name fails when it is blank, the placeholder or the default name resource.
            if (Name == Properties.Resources.CustomTickmark_SpecifyTickmarkName || Name == Properties.Resources.CustomTickmark_DefaultName || string.IsNullOrWhiteSpace(Name))
            {
                NameError = true;
                NameErrorText = Properties.Resources.CustomTickmark_ErrorMessage_NoSpecifiedName;
            }

            // The duplicate check runs only for a name that passed the first check, and compares
            // exact names among custom stamps of this item's Type.
            if (!NameError && tickmarkStampService.GetCustomStampsByType(reviewItem.Type).Any(t => t.Name == Name))
            {
                NameError = true;
                NameErrorText = Properties.Resources.CustomTickmark_ErrorMessage_DuplicateName;
            }

            if (Text == Properties.Resources.CustomTickmark_Tickmark_DefaultText || string.IsNullOrWhiteSpace(Text))
            {
                CharacterError = true;
                CharacterErrorText = Properties.Resources.CustomTickmark_ErrorMessage_MinimumCharacters;
            }

            // Text here is non-blank, because blank text already set CharacterError. The limit
            // counts every character, spaces included: "ABC" passes and "ABCD" fails.
            if (!CharacterError && Text.Length > 3)
            {
                CharacterError = true;
                CharacterErrorText = Properties.Resources.CustomTickmark_ErrorMessage_MaximumCharacters;
            }

            // A stamp counts as a duplicate when a custom stamp with the same status and text
            // exists, so the same characters may be reused under the other status.
            if (!CharacterError && tickmarkStampService.CustomStampExists(Status, Text))
            {
                CharacterError = true;
                CharacterErrorText = Properties.Resources.CustomTickmark_ErrorMessage_DuplicateTickmark;
            }

            // Only Accepted and Declined, which the Correct and Incorrect radio buttons set and the
            // CSV keeps, are allowed; the default status value fails unless StatusChanged set one.
            if (Status != ReviewStatus.Accepted && Status != ReviewStatus.Declined)
            {
                StatusError = true;
                StatusErrorText = Properties.Resources.CustomTickmark_ErrorMessage_NoStatusSelected;
            }

            // All checks run before this return, so name, character and status errors can be shown
            // together.
            return !NameError && !CharacterError && !StatusError;
        }

        private void Save()
        {
            // The stamp copies the current properties, including the preview Color taken from the
            // chosen status.
            var newStampInfo = new TickmarkStampInfo();
            newStampInfo.Text = Text;
            newStampInfo.Name = this.Name;
            newStampInfo.Status = this.Status;
            newStampInfo.Color = this.Color;

            tickmarkStampService.SaveNewCustomStamp(newStampInfo);
        }

        private void Close(Window window)
        {
            window.Close();
        }

        private void SetStampPreviewColor()
        {
            // Uses the built-in stamp matching the item's type and orientation with the chosen
            // status; only its colour is taken.
            var stampInfo = tickmarkStampService.GetStampByReviewParams(reviewItem.Type, Status, reviewItem.Orientation);
            Color = stampInfo.Color;
        }
    }
}
