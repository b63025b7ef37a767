/*
 * Drives the login screen by reading the current user's email from the user manager, looking that
 * user up through the SuraLink API, and then either storing the user in the shared AppContext and
 * navigating to the engagements list or showing an alert with a matching set of buttons. Four
 * button view models are built once in the constructor and exposed through Buttons.
 * SetButtonVisibility chooses which of them show by comparing their Content with localized
 * strings. Login and retry run the same command. A progress bar stays on while a sign-out or
 * lookup call is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.SuralinkIntegration.Exceptions;
using IxdeLia.SuralinkIntegration.Resources;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.SuraLinkApi;
using IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions;
using IxdeLia.SuralinkIntegration.Validators;
using log4net;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


namespace IxdeLia.SuralinkIntegration.ViewModels
{
    /// <summary>
    /// Represents the view model for the login screen.
    /// </summary>
    public class LoginViewModel : ObservableObject
    {
        private readonly INavigationService navigationService;
        private readonly ISuraLinkApi suraLinkApi;
        private readonly AppContext appContext;
        private readonly ILog logger;
        private readonly ISuralinkUserManager suralinkUserManager;

        /// <summary>
        /// These fields are kept alongside Buttons so the code can reach a single button directly,
        /// for example to enable the login button after validating the email.
        /// </summary>
        private readonly LoginScreenButtonViewModel loginButton = new LoginScreenButtonViewModel();
        private readonly LoginScreenButtonViewModel signOutButton = new LoginScreenButtonViewModel();
        private readonly LoginScreenButtonViewModel retryButton = new LoginScreenButtonViewModel();
        private readonly LoginScreenButtonViewModel cancelButton = new LoginScreenButtonViewModel();

        /// <summary>
        /// Set only by GetUserId. UserId has no setter, so a change notification for it is raised
        /// by hand there.
        /// </summary>
        private string userId;
        private string alertMessage;
        private bool isAlertMessageVisible;
        private bool isProgressBarVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="suraLinkApi">The SuraLink API service.</param>
        /// <param name="suralinkViewModel">The SuraLink view model.</param>
        /// <param name="appContext">The application context.</param>
        /// <param name="logger">The logger instance.</param>
        /// <param name="suralinkUserManager">The SuraLink user manager.</param>
        public LoginViewModel(INavigationService navigationService, ISuraLinkApi suraLinkApi, ISuraLinkViewModel suralinkViewModel, AppContext appContext, ILog logger, ISuralinkUserManager suralinkUserManager)
        {
            this.navigationService = navigationService;
            this.suraLinkApi = suraLinkApi;
            this.appContext = appContext;
            this.logger = logger;
            this.suralinkUserManager = suralinkUserManager;

            // This must come before InitializeButtons, because the login and retry buttons are
            // given this same command instance.
            LoginUserCommand = new AsyncRelayCommand(LoginUser);

            // The window title is set once here. The shell view model itself is not kept.
            suralinkViewModel.WindowTitle = LocalizedResources.LoginTitle;
            InitializeButtons();
        }

        /// <summary>
        /// Gets the login user command.
        /// </summary>
        /// <returns>The login user command.</returns>
        public IAsyncRelayCommand LoginUserCommand { get; }

        public string UserId
        {
            get
            {
                return userId;
            }
        }

        public string AlertMessage
        {
            get
            {
                return alertMessage;
            }
            set
            {
                SetProperty(ref alertMessage, value);
            }
        }

        public bool IsAlertMessageVisible
        {
            get
            {
                return isAlertMessageVisible;
            }
            set
            {
                SetProperty(ref isAlertMessageVisible, value);
            }
        }

        public bool IsProgressBarVisible
        {
            get
            {
                return isProgressBarVisible;
            }
            set
            {
                SetProperty(ref isProgressBarVisible, value);
            }
        }

        /// <summary>
        /// Filled once by InitializeButtons and never emptied; later states only change each
        /// button's IsVisible flag.
        /// </summary>
        public ObservableCollection<LoginScreenButtonViewModel> Buttons { get; set; } = new ObservableCollection<LoginScreenButtonViewModel>();

        /// <summary>
        /// Initializes the buttons for the login screen.
        /// </summary>
        private void InitializeButtons()
        {
            loginButton.Content = LocalizedResources.LogIn;
            loginButton.Command = LoginUserCommand;
            loginButton.IsVisible = true;
            // Starts disabled. GetUserId enables it when the stored email passes
            // IsValidEmailAddress.
            loginButton.IsEnabled = false;

            signOutButton.Content = LocalizedResources.SignOut;
            // Sign out, retry and cancel keep the default IsVisible of false, so only the login
            // button shows at first.
            signOutButton.Command = new AsyncRelayCommand(SignOut);

            retryButton.Content = LocalizedResources.Retry;
            retryButton.Command = LoginUserCommand;

            cancelButton.Content = LocalizedResources.Cancel;
            cancelButton.Command = new AsyncRelayCommand(Cancel);
            // Cancel is the only button marked as not primary.
            cancelButton.IsPrimary = false;

            Buttons.Add(loginButton);
            Buttons.Add(signOutButton);
            Buttons.Add(retryButton);
            Buttons.Add(cancelButton);
        }


        /// <summary>
        /// Signs out the user.
        /// </summary>
        /// <param name="arg">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task SignOut(System.Threading.CancellationToken arg)
        {
            // The progress bar is switched on before the try block so the finally block always
            // switches it off, whether sign-out succeeds or fails.
            IsProgressBarVisible = true;
            try
            {
                IsAlertMessageVisible = false;

                await suralinkUserManager.SignOut();

                // The window closes only after sign-out succeeds. On failure an alert is shown but
                // the visible buttons stay as they were.
                navigationService.Close();
            }
            catch (System.Exception e)
            {
                logger.Error($"LoginViewModel.SignOut: message({e.Message})");
                SetUserLoginMessage(LocalizedResources.LoginSignOutFailed);
            }
            finally
            {
                IsProgressBarVisible = false;
            }
        }

        /// <summary>
        /// Cancels the login process.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        private Task Cancel()
        {
            // Returns a completed task so this synchronous close fits the AsyncRelayCommand
            // delegate.
            navigationService.Close();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs in the user asynchronously.
        /// </summary>
        public async Task LoginUser()
        {
            // The email is read again on every run, so Retry picks up a changed account.
            GetUserId();

            // Null, empty and whitespace-only IDs stop here, with only Cancel left visible.
            if (string.IsNullOrWhiteSpace(userId))
            {
                SetUserLoginMessage(LocalizedResources.LoginNotUmsUser);
                SetButtonVisibility(LocalizedResources.Cancel);
                return;
            }

            // Only an empty or blank ID blocks the lookup. An address that failed the format check
            // in GetUserId still goes on to FindUserByEmail, and its alert is hidden here.
            IsAlertMessageVisible = false;
            IsProgressBarVisible = true;

            try
            {
                IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User.FirmUser? user = await suraLinkApi.FindUserByEmail(userId);
                if (user != null)
                {
                    // The user is stored in the shared AppContext before navigation starts.
                    appContext.User = user;

                    await navigationService.Navigate<EngagementsListViewModel>();
                }
                else
                {
                    // The call succeeded but found no SuraLink user for this email, so Sign Out
                    // and Cancel are shown.
                    SetUserLoginMessage(LocalizedResources.LoginNoSuralinkUser);
                    SetButtonVisibility(LocalizedResources.SignOut, LocalizedResources.Cancel);
                }
            }
            catch (MissingApiKeyException missingApiKeyException)
            {
                // A missing key gets no Retry button; retrieval failures below do get one.
                SetUserLoginMessage(LocalizedResources.LoginMissingApiKey);

                logger.Error($"MissingApiKeyException: message({missingApiKeyException.Message})");
                SetButtonVisibility(LocalizedResources.Cancel);
            }
            catch (RetrievingApiKeyException retrievingApiKeyException)
            {
                SetUserLoginMessage(LocalizedResources.LoginServerFailed);

                logger.Error($"RetrievingApiKeyException: message({retrievingApiKeyException.Message})");
                SetButtonVisibility(LocalizedResources.Retry, LocalizedResources.Cancel);
            }
            catch (SuralinkApiException suralinkApiException)
            {
                // A 401 response is handled like a missing API key, with the same message, the
                // same log label and only Cancel shown. Any other code is treated as a server
                // failure that can be retried.
                if (suralinkApiException.ResponseCode == 401)
                {
                    SetUserLoginMessage(LocalizedResources.LoginMissingApiKey);

                    logger.Error($"MissingApiKeyException: message({suralinkApiException.Message})");
                    SetButtonVisibility(LocalizedResources.Cancel);
                }
                else
                {
                    SetUserLoginMessage(LocalizedResources.LoginServerFailed);

                    logger.Error($"SuralinkAPIException: code({suralinkApiException.ResponseCode}) message({suralinkApiException.Message})");
                    SetButtonVisibility(LocalizedResources.Retry, LocalizedResources.Cancel);
                }
            }
            catch (System.Exception e)
            {
                // Any other exception is treated as a server failure, and Retry and Cancel are
                // shown.
                SetUserLoginMessage(LocalizedResources.LoginServerFailed);

                logger.Error($"Exception: {e.Message}");
                SetButtonVisibility(LocalizedResources.Retry, LocalizedResources.Cancel);
            }
            finally
            {
                // Runs after navigation as well as after every handled error, so the progress bar
                // never stays on.
                IsProgressBarVisible = false;
            }
        }

        /// <summary>
        /// Sets the user login message and makes it visible.
        /// </summary>
        /// <param name="message">The message to set. Default value is "Invalid user ID".</param>
        private void SetUserLoginMessage(string message = "Invalid user ID")
        {
            AlertMessage = message;
            IsAlertMessageVisible = true;
        }

        /// <summary>
        /// Sets the visibility of buttons based on the specified visible buttons.
        /// </summary>
        /// <param name="visibleButtons">The buttons to be made visible.</param>
        private void SetButtonVisibility(params string[] visibleButtons)
        {
            // A button is shown only when its Content equals one of the given names, and every
            // other button is hidden. For example, calling this with Retry and Cancel hides Log In
            // and Sign Out and shows Retry and Cancel.
            foreach (var button in Buttons)
            {
                button.IsVisible = visibleButtons.Any(name => button.Content == name);
            }
        }


        /// <summary>
        /// Retrieves the user ID using the Suralink user manager and updates the view state based on the user ID validation.
        /// </summary>
        private void GetUserId()
        {
            userId = suralinkUserManager.GetEmail();
            OnPropertyChanged(nameof(UserId));
            // IsValidEmailAddress returns false for null, so this line cannot throw when GetEmail
            // returns null.
            loginButton.IsEnabled = userId.IsValidEmailAddress();

            // An empty ID hides the alert here, and LoginUser then shows the not-UMS message. A
            // valid ID also clears any earlier alert.
            if (string.IsNullOrEmpty(userId) || loginButton.IsEnabled)
            {
                IsAlertMessageVisible = false;
                return;
            }

            if (!loginButton.IsEnabled)
            {
                // For a whitespace-only ID, LoginUser then replaces this text with the not-UMS
                // message. For any other invalid ID, this alert is hidden again when LoginUser
                // goes on to the lookup.
                SetUserLoginMessage("Invalid user ID");
            }
        }
    }
}
