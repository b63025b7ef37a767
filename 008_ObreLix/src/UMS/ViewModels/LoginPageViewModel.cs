/*
 * Drives the sign-in page. LoginCommand opens the web sign-in window, asks the license service to
 * sign the user in, and routes the outcome to one of three page states (sign-in, provide details
 * or blocked), or onward to a pending project or the start page. The three state setters keep the
 * states exclusive by clearing the other two whenever one becomes true. OpenProjectCallBack, when
 * set, replaces the start page as the destination and is cleared after its single use, from either
 * SignIn or SendUserDetails. The skip command stays unavailable until a sign-in attempt has
 * refreshed ShowSkipButton.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.License;
using ObreLix.UMS.Storage;
using ObreLix.UMS.User;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using System;
using System.Threading.Tasks;
using ObreLix.Properties;
using Action = System.Action;

namespace ObreLix.UMS.ViewModels
{
    public class LoginPageViewModel : ObservableObject
    {
        private readonly IAuthStorage authStorage;
        private readonly IUmsLicenseService umsLicenseService;
        private readonly IUmsMainWindowNavigation mainWindowNavigation;
        private readonly ILicenseValidationService licenseValidationService;
        private readonly IUserInformationService userInformationService;

        /// <summary>
        /// Runs at most once: the success path of SignIn or SendUserDetails invokes it and sets it
        /// back to null, so a later success falls back to the start page.
        /// </summary>
        public Action OpenProjectCallBack { get; set; }

        private bool isDisabled;
        public bool IsDisabled { get => isDisabled; set => SetProperty(ref isDisabled, value); }

        private IAsyncRelayCommand loginCommand;
        public IAsyncRelayCommand LoginCommand
        {
            // Created on first read and cached; CanLogin reads IsDisabled whenever the command's
            // CanExecute is queried.
            get => loginCommand ?? (loginCommand = new AsyncRelayCommand(Login, CanLogin));
            set => loginCommand = value;
        }

        private string userName;
        public string UserName { get => userName; set => SetProperty(ref userName, value); }

        private string userNameValidationMessage;
        public string UserNameValidationMessage { get => userNameValidationMessage; set => SetProperty(ref userNameValidationMessage, value); }

        private bool showUserNameValidationMessage;
        public bool ShowUserNameValidationMessage { get => showUserNameValidationMessage; set => SetProperty(ref showUserNameValidationMessage, value); }

        private IAsyncRelayCommand sendUserDetailsCommand;
        public IAsyncRelayCommand SendUserDetailsCommand
        {
            get => sendUserDetailsCommand ?? (sendUserDetailsCommand = new AsyncRelayCommand(SendUserDetails));
            set => sendUserDetailsCommand = value;
        }

        private bool showSkipButton;

        public bool ShowSkipButton
        {
            get => showSkipButton;
            set => SetProperty(ref showSkipButton, value);
        }

        private IRelayCommand skipCommand;

        public IRelayCommand SkipCommand
        {
            // CanSkipLogin is re-read only when SignIn calls NotifyCanExecuteChanged, so setting
            // ShowSkipButton elsewhere does not refresh the bound button by itself.
            get => skipCommand ?? (skipCommand = new RelayCommand(SkipLogin, CanSkipLogin));
            set => skipCommand = value;
        }

        private bool inSignInState;
        public bool InSignInState
        {
            get => inSignInState;
            set
            {
                // Setting true clears the other two states; setting false leaves them as they are,
                // so all three can be false at once.
                SetProperty(ref inSignInState, value);
                if (inSignInState)
                {
                    InBlockedState = false;
                    InProvideDetailsState = false;
                }
            }
        }

        private bool inProvideDetailsState;
        public bool InProvideDetailsState
        {
            get => inProvideDetailsState;
            set
            {
                SetProperty(ref inProvideDetailsState, value);
                if (inProvideDetailsState)
                {
                    InSignInState = false;
                    InBlockedState = false;
                }
            }
        }

        private bool inBlockedState;
        public bool InBlockedState
        {
            get => inBlockedState;
            set
            {
                SetProperty(ref inBlockedState, value);
                if (inBlockedState)
                {
                    InSignInState = false;
                    InProvideDetailsState = false;
                }
            }
        }

        private string errorMessage;
        public string ErrorMessage { get => errorMessage; set => SetProperty(ref errorMessage, value); }

        private bool showErrorMessage;
        public bool ShowErrorMessage { get => showErrorMessage; set => SetProperty(ref showErrorMessage, value); }
        /// <summary>
        /// Limits the provide-details state to one showing per view model instance; a later
        /// successful sign-in without stored details goes straight on.
        /// </summary>
        private bool userInformationChecked;

        public LoginPageViewModel(IUmsLicenseService _umsLicenseService, IUserInformationService _userInformationService, ILicenseValidationService _licenseValidationService, IAuthStorage _authStorage,
            IUmsMainWindowNavigation _navigation)
        {
            licenseValidationService = _licenseValidationService;
            userInformationService = _userInformationService;
            authStorage = _authStorage;
            umsLicenseService = _umsLicenseService;
            mainWindowNavigation = _navigation;

            InSignInState = true;
        }

        private async Task Login()
        {
            // IsDisabled stays true for the whole sign-in, including the wait on the license
            // service, and is cleared only after SignIn returns.
            IsDisabled = true;
            ResetErrorMessage();
            mainWindowNavigation.ShowLoginWebView();
            await SignIn();
            IsDisabled = false;
        }

        private async Task SignIn()
        {
            // The skip button is offered in every license mode except AlwaysOn. With AlwaysOn,
            // ShowSkipButton is false, so CanSkipLogin returns false whatever the service's own
            // flag says.
            ShowSkipButton = umsLicenseService.LicenseMode != LicenseMode.AlwaysOn;
            SkipCommand.NotifyCanExecuteChanged();

            // This is read before SignInUser is awaited. When no one-time code was stored, the
            // sign-in result is discarded and the page keeps its current state.
            var oneTimeCodeProvided = authStorage.HasOneTimeAuthCode();

            var errorType = await umsLicenseService.SignInUser();

            if (!oneTimeCodeProvided)
            {
                return;
            }

            // Any error keeps the user on this page with a message: Unauthorized gets its own
            // text, and every other error gets the generic one.
            if (errorType != ErrorType.None)
            {
                SetErrorMessage(errorType);
                SkipCommand.NotifyCanExecuteChanged();
                return;
            }
            if (umsLicenseService.SignInRequired)
            {
                return;
            }

            // Without the FinancialStatementSuite feature the user is blocked, before stored user
            // details are looked at.
            if (!licenseValidationService.IsEnabled(Feature.FinancialStatementSuite))
            {
                InBlockedState = true;
                return;
            }

            // Missing details send the user to the details form only while userInformationChecked
            // is still false.
            if (!await userInformationService.UserInformationProvidedAsync() && !userInformationChecked)
            {
                userInformationChecked = true;
                InProvideDetailsState = true;
                return;
            }

            if (OpenProjectCallBack == null)
            {
                mainWindowNavigation.OpenStartPage();
            }
            else
            {
                OpenProjectCallBack.Invoke();
                OpenProjectCallBack = null;
            }
        }

        /// <summary>
        /// On invalid input it stops and leaves the validation message visible. On success it saves
        /// the name, then opens the pending project or the start page.
        /// </summary>
        private async Task SendUserDetails()
        {
            if (!UserDetailsValid())
            {
                return;
            }

            await userInformationService.UpdateUserInformationAsync(UserName);
            // A project asked for on the command line opens now, as after a sign-in without details.
            (OpenProjectCallBack ?? mainWindowNavigation.OpenStartPage)();
            OpenProjectCallBack = null;
        }

        private bool UserDetailsValid()
        {
            // Null, empty and whitespace-only names are rejected; surrounding spaces are kept and
            // count toward the length limit below.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                UserNameValidationMessage = Properties.Resources.LoginPage_EmptyUserNameValidationMessage;
                ShowUserNameValidationMessage = true;
                return false;
            }
            // Length counts UTF-16 characters: 100 passes, 101 fails.
            if (UserName.Length > 100)
            {
                UserNameValidationMessage = Properties.Resources.LoginPage_UserNameTooLongValidationMessage;
                ShowUserNameValidationMessage = true;
                return false;
            }

            UserNameValidationMessage = string.Empty;
            ShowUserNameValidationMessage = false;
            return true;
        }

        private void SetErrorMessage(ErrorType errorType)
        {
            if (errorType == ErrorType.Unauthorized)
            {
                ErrorMessage = Properties.Resources.LoginPage_UnauthorizedError;
            }
            else
            {
                ErrorMessage = Properties.Resources.LoginPage_GenericError;
            }
            ShowErrorMessage = true;
        }

        private void ResetErrorMessage()
        {
            showErrorMessage = false;
            errorMessage = string.Empty;
        }

        private bool CanSkipLogin()
        {
            // Both must hold: the page has offered the button, and the license service allows
            // skipping.
            return ShowSkipButton && umsLicenseService.CanSkipLogin;
        }

        private void SkipLogin()
        {
            // Goes to the start page and leaves any pending OpenProjectCallBack untouched.
            mainWindowNavigation.OpenStartPage();
        }

        private bool CanLogin()
        {
            return !IsDisabled;
        }
    }
}
