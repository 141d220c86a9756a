/*
 * Drives the home screen: menu buttons switch the app's main page through PageService, and scan
 * buttons push a ScanPage with a chosen scan method onto the navigation stack. The constructor
 * wires every command and reads the logged-in user's rights once, so LoggedUser.user must be set
 * before the view model is built. InitializeNotifications is a separate asynchronous step that
 * fetches the user's notification count and styles the notification button.
 */
using MITEVEX.Models;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using MITEVEX.TabPages;
using MITEVEX.Views.Intervention.InventoryIntervention;
using MITEVEX.Views.InterventionRequest;
using MITEVEX.Views.MyInstruments;
using MITEVEX.Views.Notifications;
using MITEVEX.Views.Scan;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.Exceptions;

namespace MITEVEX.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        private INavigation _navigation;
        private IInstrumentService _instrumentService;
        private IAppColorService _appColorService;

        private bool _notificationsToShow;
        private Color _backgroundButtonNotificationColor;
        private Color _buttonNotificationIconColor;
        private string _buttonNotificationIcon;
        private string _buttonNotificationLabel;
        /// <summary>
        /// Computed once in the constructor from HasCRight and not refreshed here if the user's
        /// rights change later.
        /// </summary>
        private bool _userInterventionAuthorized;

        public bool NotificationsToShow
        {
            get => _notificationsToShow;
            set => SetValue(ref _notificationsToShow, value);
        }

        public Color BackgroundButtonNotificationColor
        {
            get => _backgroundButtonNotificationColor;
            set => SetValue(ref _backgroundButtonNotificationColor, value);
        }

        public Color ButtonNotificationIconColor
        {
            get => _buttonNotificationIconColor;
            set => SetValue(ref _buttonNotificationIconColor, value);
        }

        public string ButtonNotificationIcon
        {
            get => _buttonNotificationIcon;
            set => SetValue(ref _buttonNotificationIcon, value);
        }

        public string ButtonNotificationLabel
        {
            get => _buttonNotificationLabel;
            set => SetValue(ref _buttonNotificationLabel, value);
        }

        public ICommand OnClickMyInstrumentsButton { get; set; }

        public ICommand OnClickInventoryButton { get; set; }

        public ICommand OnClickInterventionButton { get; set; }

        public ICommand OnClickHistoricButton { get; set; }

        public ICommand OnClickScanCameraButton { get; set; }

        public ICommand OnClickScanQuickscanButton { get; set; }

        public ICommand OnClickScanKeyboardButton { get; set; }

        public bool UserInterventionAuthorized
        {
            get => _userInterventionAuthorized;
            set => SetValue(ref _userInterventionAuthorized, value);
        }

        public HomeViewModel(INavigation navigation, IInstrumentService instrumentService, IAppColorService appColorService)
        {
            this._navigation = navigation;
            this._instrumentService = instrumentService;
            this._appColorService = appColorService;


            // Menu buttons go through GoToPage, which hands only a page type to PageService,
            // whereas the scan buttons below build a ScanPage instance and push it on this view
            // model's INavigation.
            OnClickMyInstrumentsButton = new Command(() =>
            {
                GoToPage(typeof(MyInstrumentsPage));
            });
            OnClickInventoryButton = new Command(() =>
            {
                GoToPage(typeof(InventoryFilterPage));
            });

            OnClickInterventionButton = new Command(() =>
            {
                GoToPage(typeof(InterventionRequest_Basket));
            });

            OnClickHistoricButton = new Command(() =>
            {
                GoToPage(typeof(ScanHistoryMain));
            });
            // The three scan buttons differ only in the ScanMethod passed to the same ScanPage
            // constructor.
            OnClickScanCameraButton = new Command(() => GoToScanPage(ScanMethod.CAMERA));
            OnClickScanQuickscanButton = new Command(() => GoToScanPage(ScanMethod.QUICKSCAN));
            OnClickScanKeyboardButton = new Command(() => GoToScanPage(ScanMethod.MANUAL));
            UserInterventionAuthorized = LoggedUser.user.HasCRight();
        }

        public async Task InitializeNotifications()
        {
            // The count is fetched for the current login; with zero notifications
            // NotificationsToShow is false, but the label, colors and icon are still set, e.g. a
            // count of 3 is formatted into NOTIFICATION_NUMBER's placeholder.
            int notificationCounter = await _instrumentService.GetCountInstrumentsNotifications(LoggedUser.user.Login);
            NotificationsToShow = notificationCounter > 0;
            BackgroundButtonNotificationColor = _appColorService.GetColor("redTransparentLightColor");
            ButtonNotificationLabel = string.Format(AppResources.NOTIFICATION_NUMBER, notificationCounter);
            ButtonNotificationIconColor = _appColorService.GetColor("redDarkTransparentColor");
            ButtonNotificationIcon = "md-notifications-active";
        }

        /// <summary>
        /// Any exception from the page switch goes to ExceptionHandler instead of propagating out
        /// of the bound command.
        /// </summary>
        public void GoToPage(Type typePage)
        {
            try
            {
                PageService.ChangeMainPage(typePage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Being async void, this returns no Task to the command, so this try/catch is the only
        /// place a failure of the constructor or PushAsync is handled.
        /// </summary>
        public async void GoToScanPage(ScanMethod scanMethod)
        {
            try
            {
                Views.Scan.ScanPage page = new Views.Scan.ScanPage(scanMethod);
                await _navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same async void pattern as GoToScanPage, with no command wired to it in this class.
        /// </summary>
        public async void GoToNotificationsPage()
        {
            try
            {
                await _navigation.PushAsync(new NotificationsPage());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

    }
}
