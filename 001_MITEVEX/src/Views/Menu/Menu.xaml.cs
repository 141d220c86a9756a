/*
 * Builds the side menu page. It shows the logged-in user's name and profile, fills the list with
 * navigation entries, and keeps a coloured network badge in step with connectivity messages. The
 * badge is set once from the checker's current status during construction. After that it is
 * updated on the main thread each time a "NetworkStatus" message arrives. Logout asks for
 * confirmation, disconnects the barcode scanner, switches the main page to the login view, then
 * calls the authentication service's logout inside an Autofac lifetime scope.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MITEVEX.ViewModels;
using MITEVEX.Services;
using MITEVEX.Views.Login;
using MITEVEX.Views.Home;
using MITEVEX.Views.Settings;
using MITEVEX.Views.Feedback;
using MITEVEX.Exceptions;
using MITEVEX.Views.Profile;
using Autofac;
using MITEVEX.Helpers;

namespace MITEVEX.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Static, so every Menu instance binds to the same view model object.
        /// </summary>
        public static MenuViewModel VIEW_MODEL = new MenuViewModel();

        /// <summary>
        /// Set while a logout confirmation is pending, so repeated taps don't open a second alert;
        /// it is cleared when the page appears and when the handler finishes.
        /// </summary>
        bool disconnectBtnSelected;

        public ListView MenuListView { get { return menuListView; } }

        public StackLayout AvatarHeader { get { return avatarHeader; } }

        public Menu()
        {
            InitializeComponent();
            avatar.TextColor = AppColorService.Get("cyanThemeColor");
            BindingContext = VIEW_MODEL;
            _subscribesMessagesNetworkStatus();
            // Reads LoggedUser.user directly, so a user must be logged in before this page is
            // constructed.
            Username.Text = Models.LoggedUser.user.FirstName + " " + Models.LoggedUser.user.LastName;
            UserRole.Text = Models.LoggedUser.user.Profile;
            UserRole.LineBreakMode = LineBreakMode.TailTruncation;

            var menuItems = new System.Collections.Generic.List<MasterMenuItem>();
            menuItems.Add(new MasterMenuItem { Title = AppResources.PAGE_HOME, IconSource = "md-home", TargetType = typeof(HomePage) });
            menuItems.Add(new MasterMenuItem { Title = AppResources.PAGE_NAME_SETTINGS, IconSource = "md-settings", TargetType = typeof(SettingsPage) });
            menuItems.Add(new MasterMenuItem { Title = AppResources.PAGE_NAME_FEEDBACK, IconSource = "md-comment", TargetType = typeof(FeedbackPage) });
            // Unlike the three entries above, the sync entry has no target page type.
            menuItems.Add(new MasterMenuItem { Title = AppResources.MENU_ITEM_SYNC, IconSource = "md-refresh", TargetType = null });
            menuListView.ItemsSource = menuItems;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-arms the logout tap guard each time the page is shown.
            disconnectBtnSelected = false;
        }

        private async void logoutImgTapped(object sender, EventArgs e)
        {
            if (disconnectBtnSelected)
                return;
            disconnectBtnSelected = true;

            /* Confirmation alert to disconnect */
            var result = await DisplayAlert(
                      AppResources.LOGOUT_TITLE,
                      AppResources.LOGOUT_CONFIRMATION,
                      AppResources.VALIDATE_ACTION,
                      AppResources.REJECT_ACTION);
            // Only a confirmed alert logs out; cancelling falls through to clearing the guard.
            if (result)
            {
                // Scanner disconnect failures go to the exception handler and are swallowed, so
                // logout still reaches the login page.
                try
                {
                    App.BluetoothBarcodeScanner.Disconnect();
                    App.IsQuickscanConnected = false;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                //Go back to login view
                Application.Current.MainPage = new LoginPage(false);
                // The login page is already shown before the service logout runs; the scope is
                // disposed once LogoutUser completes.
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var authenticationService = scope.Resolve<IAuthenticationService>();
                    await authenticationService.LogoutUser();
                }
            }

            disconnectBtnSelected = false;
       }

        private async void avatarImgTapped(object sender, EventArgs e)
        {
            PageService.ChangeMainPage(typeof(ProfilePage), null);
        }

        private void _subscribesMessagesNetworkStatus()
        {
            // Sets the badge from the current status first, because the subscription only reacts
            // to later messages.
            _setCorrectStatus(ConnectivityChecker.Instance.GetStatus());
            MessagingCenter.Subscribe<ConnectivityChecker, ConnectivityCheckerStatus>(this, "NetworkStatus", (sender, args) =>
            {
                // View properties are changed on the main thread, whatever thread the message was
                // sent from.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _setCorrectStatus(args);
                });
            });
        }

        private void _setCorrectStatus(ConnectivityCheckerStatus status)
        {
            Color color;
            string badgeLabel;

            // Only ONLINE and WEBSERVER_UNAVAILABLE get their own colour and label; every other
            // status shows the grey offline badge.
            switch (status)
            {
                case ConnectivityCheckerStatus.ONLINE:
                    color = AppColorService.Get("greenFernColor");
                    badgeLabel = AppResources.NETWORK_STATUS_ONLINE_SHORT;
                    break;
                case ConnectivityCheckerStatus.WEBSERVER_UNAVAILABLE:
                    color = AppColorService.Get("orangeColor");
                    badgeLabel = AppResources.NETWORK_STATUS_WEBSERVICE_OFFLINE_SHORT;
                    break;
                default:
                    color = AppColorService.Get("greyColor");
                    badgeLabel = AppResources.NETWORK_STATUS_OFFLINE_SHORT;
                    break;
            }

            NetworkStatusContainer.BackgroundColor = color;
            NetworkStatusOfflineLabel.Text = badgeLabel;
        }
    }
}
