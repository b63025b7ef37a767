/*
 * Backs the web sign-in window. Reading Url builds an authorization request that carries a fresh
 * random state. Each URI the web view requests is passed to the command, which acts only on
 * requests to the redirect host. A matching state and a non-empty code are stored through the auth
 * storage, OneTimeCodeReceived is set, and the window is closed through the window service.
 */
using ObreLix.Models.Settings;
using ObreLix.UMS.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Web;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using ObreLix.Interfaces;

namespace ObreLix.UMS.ViewModels
{
    public class LoginWebViewViewModel : ObservableObject, IClosable
    {
        private string title = null;

        public string Title
        {
            get => title;
            set
            {
                SetProperty(ref title, value);
            }
        }

        public string Url
        {
            get
            {
                // Every read creates a new state and replaces the previous one, so only a response
                // to the URL from the latest read is accepted; reading Url also sets Title.
                expectedState = UriUtils.RandomDataBase64url(32);
                var state = $"response_type=code&redirect_uri={apiSettings.RedirectUrl}" + $"&state={expectedState}";
                Title = Properties.Resources.LoginWebView_Title;

                var uriBuilder = new UriBuilder(apiSettings.UmsAuthorizationUri)
                {
                    Query = state
                };

                return uriBuilder.Uri.ToString();
            }
        }

        private IRelayCommand<string> onWebResourceRequestedCommand;

        public IRelayCommand<string> OnWebResourceRequestedCommand
        {
            get => onWebResourceRequestedCommand ?? (onWebResourceRequestedCommand = new RelayCommand<string>(OnWebResourceRequestedExecute, CanExecuteOnWebResourceRequested));
            set => onWebResourceRequestedCommand = value;
        }


        public bool OneTimeCodeReceived { get; private set; }

        private string expectedState;

        private readonly IAuthStorage authStorage;
        private readonly IWindowService windowService;
        private readonly ApiSettings apiSettings;
        private readonly ILogger logger;

        public LoginWebViewViewModel(IAuthStorage _authStorage, IWindowService _windowService, ApiSettings _apiSettings, ILogger _logger)
        {
            authStorage = _authStorage;
            windowService = _windowService;
            apiSettings = _apiSettings;
            logger = _logger;
        }

        private void OnWebResourceRequestedExecute(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out Uri uriValue))
            {
                return;
            }
            // Requests to any other host (compared ignoring case) are left alone, so ordinary page
            // loads do nothing here.
            if(!string.Equals(uriValue.Host, apiSettings.UmsRedirectHostName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                var parsedQuery = HttpUtility.ParseQueryString(uriValue.Query);
                var returnedState = parsedQuery.Get("state");
                // Rejected when Url was never read, leaving expectedState empty, or when the
                // returned state differs in any character, since the comparison is ordinal.
                if (string.IsNullOrEmpty(expectedState) || !string.Equals(returnedState, expectedState, StringComparison.Ordinal))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Authorization response state does not match the request"));
                    return;
                }

                // The query key for the code comes from the settings; a missing or empty value is
                // logged and leaves the window open.
                var code = parsedQuery.Get(apiSettings.UmsAuthorizationCodeKey);
                
                if (string.IsNullOrEmpty(code))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Failed to parse response code"));
                    return;
                }
                // The code and the flag are both set before the close request is made.
                authStorage.SetOneTimeCode(code);
                OneTimeCodeReceived = true;
                windowService.Close(this);
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Failed to parse response code", e));
            }
        }

        private bool CanExecuteOnWebResourceRequested(string uri)
        {
            return true;
        }

        public void Close()
        {
            // Clears the flag, so OneTimeCodeReceived reads false after this runs.
            OneTimeCodeReceived = false;
        }
    }
}
