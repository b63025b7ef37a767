/*
 * Runs the engagement picking screen. Display fetches the user's engagements once, sorts them by
 * name, caches them in the shared AppContext and shows them as mapped rows. Later visits reuse
 * that cache until another screen sets it to null. A change to SearchTerm rebuilds the rows from
 * the cache and filters them. Choosing a row stores it as AppContext.SelectedEngagement and then
 * navigates to the documents screen.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.SuralinkIntegration.Extensions;
using IxdeLia.SuralinkIntegration.Mappers;
using IxdeLia.SuralinkIntegration.Services;
using AppContext = IxdeLia.SuralinkIntegration.Services.AppContext;
using IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions;
using IxdeLia.SuralinkIntegration.SuraLinkApi;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class EngagementsListViewModel : ObservableObject, IViewModel
    {
        private readonly INavigationService navigationService;

        private readonly ISuraLinkApi suralinkApi;

        private readonly ISuraLinkViewModel suralinkViewModel;

        private readonly AppContext appContext;

        private readonly ILog logger;

        public IAsyncRelayCommand SelectEngagementCommand { get; }

        public ICommand CancelCommand { get; }

        public OverlayViewModel OverlayDataContext { get; set; } = new();

        public ErrorPresentingViewModel ErrorDataContext { get; set; } = new();
        private ObservableCollection<EngagementViewModel> engagements;
        public ObservableCollection<EngagementViewModel> Engagements
        {
            get => engagements;

            set
            {
                _ = SetProperty(ref engagements, value);
                OverlayDataContext.IsOverlayVisible = false;
            }
        }

        private string searchTerm;
        
        public string SearchTerm
        {
            get => searchTerm;

            set
            {
                if (SetProperty(ref searchTerm, value))
                {
                    FilterData();
                }
            }
        }

        public EngagementsListViewModel(INavigationService navigationService, ISuraLinkApi suralinkApi, ISuraLinkViewModel suralinkViewModel, AppContext appContext, ILog logger)
        {
            this.navigationService = navigationService;
            this.suralinkApi = suralinkApi;
            this.suralinkViewModel = suralinkViewModel;
            this.appContext = appContext;
            this.logger = logger;
            // Retry is wired once and never replaced, so every error on this screen, including a
            // failed selection, retries by running Display again. No skip command is set, so
            // CanSkip stays false.
            ErrorDataContext.RetryCommand = new AsyncRelayCommand(HandleErrorScreen);
            SelectEngagementCommand = new AsyncRelayCommand<EngagementViewModel>(SelectEngagement);
            CancelCommand = new RelayCommand<Window>(CloseWindow);
        }

        private void CloseWindow(Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// The row is converted back to the API model because the documents screen reads the
        /// engagement Id from AppContext.SelectedEngagement.
        /// </summary>
        private async Task SelectEngagement(EngagementViewModel selectedEngagement)
        {
            try
            {
                appContext.SelectedEngagement = EngagementMapper.ToSuraLinkModel(selectedEngagement);
                await navigationService.Navigate<DocumentsListViewModel>();
            }
            catch (Exception error)
            {
                ShowErrorMessage();
                logger.Error("Exception: " + error.Message);
            }
        }

        /// <summary>
        /// Always remaps from the cache rather than from the current rows, so a shorter term
        /// restores rows. A blank or whitespace-only term stops after the remap and shows
        /// everything. Example: "  acme " is trimmed to "acme" before matching.
        /// </summary>
        public void FilterData()
        {
            try
            {
                Engagements = appContext.Engagements.Select(EngagementMapper.ToViewModel).ToObservable();
                var trimmedSearchTerm = SearchTerm.Trim();
                if (string.IsNullOrEmpty(trimmedSearchTerm))
                {
                    return;
                }
                Engagements = Engagements.Where(e => e.Contains(trimmedSearchTerm)).ToObservable();
            }
            catch (Exception error)
            {
                ShowErrorMessage();
                logger.Error("Exception: " + error.Message);
            }
        }

        public async Task Display()
        {
            try
            {
                suralinkViewModel.WindowTitle = "Document manager - Ixdelia";
                // Writing the field directly clears the search without calling FilterData.
                searchTerm = string.Empty;
                // A fetch happens only when the cache is null; the Engagements setter below hides
                // the overlay shown here.
                if (appContext.Engagements == null)
                {
                    OverlayDataContext.IsOverlayVisible = true;
                    OverlayDataContext.OverlayHeader = "Fetching Engagements";
                    OverlayDataContext.OverlayMessage = "Your Engagements are being loaded, IxdeLia will be ready shortly.";
                    appContext.Engagements = await suralinkApi.GetEngagements(appContext.User);
                    appContext.Engagements = appContext.Engagements.OrderBy(e => e.Name).ToList();
                }
                
                // Rows are rebuilt from the sorted cache on every visit, whether or not a fetch
                // just happened.
                Engagements = appContext.Engagements.Select(EngagementMapper.ToViewModel).ToObservable();
            }
            catch (SuralinkApiException error)
            {
                ShowErrorMessage();
                logger.Error($"SuralinkAPIException: code({error.ResponseCode}) message({error.Message})");
            }
            catch (Exception error)
            {
                ShowErrorMessage();
                logger.Error("Exception: " + error.Message);
            }
        }

        /// <summary>
        /// The header and text are fixed, so failures in selection and filtering also appear as a
        /// fetch failure.
        /// </summary>
        private void ShowErrorMessage()
        {
            ErrorDataContext.ErrorHeader = "Could not Fetch Engagements";
            ErrorDataContext.ErrorMessage = "There was an error fetching Engagements from SuraLink";
            ErrorDataContext.IsErrorMessageVisible = true;
        }

        /// <summary>
        /// Hides the error before reloading; if Display fails again, ShowErrorMessage makes it
        /// visible once more.
        /// </summary>
        private async Task HandleErrorScreen()
        {
            ErrorDataContext.IsErrorMessageVisible = false;
            await Display();
        }
    }
}
