/*
 * Sets up a multi-step intervention request from four child view models built over shared
 * services. The preferences view model is handed to the expedition and response view models, and
 * the response view model also gets the basket. InternetIsAvailable follows the connectivity
 * checker. It is read once at construction and read again on each "NetworkStatus" message, on the
 * main thread, after which OnInternetStatusChange is raised. InitializeInterventionRequest runs
 * the preferences set-up chain alongside the basket's ineligible-instrument load. It marks both
 * view models as initialized only after both tasks finish.
 */
using MITEVEX.Events;
using static MITEVEX.Events.Delegates;
using MITEVEX.Helpers;
using MITEVEX.Services;
using MITEVEX.ViewModels.InterventionRequest;
using MITEVEX.ViewModels.Settings;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class InterventionRequestViewModel : BaseViewModel
    {
        private readonly IInterventionRequestService _interventionRequestService;
        private readonly IConnectivityChecker _connectivityChecker;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;

        private bool _internetIsAvailable;

        public event BooleanEventHandler OnInternetStatusChange;

        public bool InternetIsAvailable
        {
            get { return _internetIsAvailable; }
            set { SetValue(ref _internetIsAvailable, value); }
        }

        public BasketViewModel BasketViewModel { get; set; }
        public PreferencesInterventionViewModel PreferencesInterventionViewModel { get; set; }
        public ExpeditionViewModel ExpeditionViewModel { get; set; }
        public ResponseViewModel ResponseViewModel { get; set; }
        public bool IsInitialized { get; set; }

        public InterventionRequestViewModel(IScanService scanService,
            IInstrumentService instrumentService,
            INavigation navigation,
            IInventoryService inventoryService,
            IInterventionRequestService interventionRequestService,
            IScanResultsService scanResultsService,
            IConnectivityChecker connectivityChecker,
            Acr.UserDialogs.IUserDialogs userDialogs,
            IPreferencesInterventionService preferencesInterventionService)
        {
            // Tags the shared scan service with this type's name, "InterventionRequestViewModel".
            scanService.CallerName = GetType().Name;
            _interventionRequestService = interventionRequestService;
            _connectivityChecker = connectivityChecker;
            _userDialogs = userDialogs;

            // Built first because the expedition and response view models take it. The response
            // view model is built last because it also needs the expedition and basket instances.
            PreferencesInterventionViewModel = new PreferencesInterventionViewModel(preferencesInterventionService, interventionRequestService, navigation);
            ExpeditionViewModel = new ExpeditionViewModel(PreferencesInterventionViewModel);
            BasketViewModel = new BasketViewModel(navigation, interventionRequestService, instrumentService, scanService, scanResultsService);
            ResponseViewModel = new ResponseViewModel(PreferencesInterventionViewModel, ExpeditionViewModel, BasketViewModel, interventionRequestService, instrumentService);

            // Sets the flag before subscribing, so it is valid even if no status message ever
            // arrives.
            _handleIsConnectedToInternet();

            // Stays false until InitializeInterventionRequest completes without an exception.
            IsInitialized = false;

            // A null source accepts "NetworkStatus" from any ConnectivityChecker. The status sent
            // in the message is ignored and the checker is queried again instead.
            MessagingCenter.Subscribe<ConnectivityChecker, ConnectivityCheckerStatus>(this, "NetworkStatus", (ConnectivityChecker sender, ConnectivityCheckerStatus args) => {
                // The property change and the event both reach bound UI, so they are marshalled
                // onto the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    _handleIsConnectedToInternet();
                    OnInternetStatusChange?.Invoke(new BooleanEventArgs(InternetIsAvailable));
                });
            }, null);
        }

        /// <summary>
        /// Initialize PreferencesIntervention ViewModel
        /// </summary>
        /// <returns></returns>
        public async Task InitializeInterventionRequest()
        {
            // The two branches run concurrently, while the four preference steps run one after
            // another. SelectedSender is read only after the three initialisations finish, and a
            // null SelectedSender throws there. If either branch faults, WhenAll rethrows and
            // neither flag below is set.
            await Task.WhenAll(
                Task.Run(async () =>
                {
                    await PreferencesInterventionViewModel.InitializeTypesList();
                    await PreferencesInterventionViewModel.InitializeFormData();
                    await PreferencesInterventionViewModel.InitializeSavesList();
                    await PreferencesInterventionViewModel.UpdateSenderAttributes(PreferencesInterventionViewModel.SelectedSender.LastName,
                        PreferencesInterventionViewModel.SelectedSender.FirstName);
                }),
                BasketViewModel.InitializeIneligiblesInstruments()
            );

            // Reached only after both branches have completed.
            PreferencesInterventionViewModel.IsInitialized = true;
            IsInitialized = true;
        }

        /// <summary>
        /// Update InternetIsAvailable flag value by getting the Connectivity status
        /// </summary>
        public void _handleIsConnectedToInternet()
        {
            // Only ONLINE counts as available; any other status sets false.
            InternetIsAvailable = _connectivityChecker.GetStatus() == ConnectivityCheckerStatus.ONLINE;
        }
    }
}
