/*
 * Builds the home screen and wires every control to HomeViewModel commands. The constructor
 * resolves the view model from the Autofac container, handing it this page's Navigation. It then
 * creates four tile buttons and three floating scan buttons and places them in containers declared
 * in XAML. Each time the page appears, it sets the theme, listens for the "EndSync" message from
 * SynchronizationPopupPage to reload notifications, loads them once itself, and resizes the tiles
 * from their rendered width. OnDisappearing removes the listener, and any failure while loading
 * notifications goes to ExceptionHandler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels;
using MITEVEX.Services;
using Autofac;
using MITEVEX.Views.Synchronizations;
using MITEVEX.Exceptions;

namespace MITEVEX.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Typed view over BindingContext; the getter yields null if the context holds another
        /// type, and setting it rebinds the XAML bindings.
        /// </summary>
        public HomeViewModel ViewModel
        {
            get => BindingContext as HomeViewModel;
            set => BindingContext = value;
        }

        private Components.CustomButton instrumentsButton;
        private Components.CustomButton inventoryButton;
        private Components.CustomButton interventionButton;
        private Components.CustomButton historyButton;

        public HomePage()
        {
            InitializeComponent();
            // The NamedParameter supplies this page's Navigation to the view model constructor
            // parameter called "navigation". Every button below reads its command from ViewModel,
            // so this line must run before they are built.
            ViewModel = AppContainer.Container.Resolve<HomeViewModel>(new NamedParameter("navigation", Navigation));
            
            // ButtonNotifications is driven by a tap recognizer rather than a command, so a tap
            // reaches the view model through _OnclickButtonNotifications.
            TapGestureRecognizer _GestureRecognizer = new TapGestureRecognizer();
            _GestureRecognizer.Tapped += _OnclickButtonNotifications;
            ButtonNotifications.GestureRecognizers.Add(_GestureRecognizer);

            instrumentsButton = new Components.CustomButton
            {
                BackgroundButtonColor = AppColorService.Get("blueThemeColor"),
                ButtonLabel = AppResources.PAGE_NAME_INSTRUMENTS.ToUpper(),
                ButtonHeight = 130,
                ButtonWidth = 160,
                ButtonIconColor = Color.White,
                ButtonIcon = "md-devices-other",
                ButtonCommand = ViewModel.OnClickMyInstrumentsButton
            };
            MyInstrumentsButton.Children.Add(instrumentsButton);

            // UserInterventionAuthorized is read once, at construction. When it is false the tile
            // is grey and IsClickable is false, so its command cannot be reached through the tile.
            // Nothing on this page updates the colour or clickability afterwards.
            inventoryButton = new Components.CustomButton
            {
                BackgroundButtonColor = ViewModel.UserInterventionAuthorized ? AppColorService.Get("greenThemeColor") : AppColorService.Get("lightGreyColor"),
                ButtonLabel = AppResources.PAGE_NAME_INVENTORY_INTERVENTION.ToUpper(),
                ButtonHeight = 130,
                ButtonWidth = 160,
                ButtonIconColor = Color.White,
                ButtonIcon = "md-playlist-add-check",
                ButtonCommand = ViewModel.OnClickInventoryButton,
                IsClickable = ViewModel.UserInterventionAuthorized
            };
            InventoryButton.Children.Add(inventoryButton);

            // Gated by the same authorization flag as the inventory tile, with orange instead of
            // green when allowed.
            interventionButton = new Components.CustomButton
            {
                BackgroundButtonColor = ViewModel.UserInterventionAuthorized ? AppColorService.Get("orangeThemeColor") : AppColorService.Get("lightGreyColor"),
                ButtonLabel = AppResources.PREFERENCES_INTERVENTION_TITLE.ToUpper(),
                ButtonHeight = 130,
                ButtonWidth = 160,
                ButtonIconColor = Color.White,
                ButtonIcon = "md-build",
                ButtonCommand = ViewModel.OnClickInterventionButton,
                IsClickable = ViewModel.UserInterventionAuthorized
            };
            InterventionButton.Children.Add(interventionButton);

            historyButton = new Components.CustomButton
            {
                BackgroundButtonColor = AppColorService.Get("purpleThemeColor"),
                ButtonLabel = AppResources.PAGE_NAME_HISTORIC.ToUpper(),
                ButtonHeight = 130,
                ButtonWidth =  160,
                ButtonIconColor = Color.White,
                ButtonIcon = "md-history",
                ButtonCommand = ViewModel.OnClickHistoricButton
            };
            HistoricButton.Children.Add(historyButton);

            // cameraButton, quickscanButton and keyboardButton are XAML containers, and each gets
            // one 70x70 floating button bound to its own scan command. The quickscan button is an
            // ActionButtonImage whose icon is an image file name, while the other two take icon
            // names.
            Scan.Text = AppResources.ITEM_SCAN.ToUpper();
            cameraButton.Children.Add(new Extentions.FloatingActionButton.ActionButton()
            {
                AutomationId = "ValidateLogIn",
                Command = ViewModel.OnClickScanCameraButton,
                ButtonIcon = "md-photo-camera",
                ButtonColor = AppColorService.Get("cyanThemeColor"),
                HorizontalOptions = LayoutOptions.End,
                ButtonIconColor = Color.FromHex("#ffffff"),
                WidthRequest = 70,
                HeightRequest = 70
            });

            quickscanButton.Children.Add(new Extentions.FloatingActionButton.ActionButtonImage()
            {
                AutomationId = "ValidateLogIn",
                Command = ViewModel.OnClickScanQuickscanButton,
                ButtonIcon = "douchette_white.png",
                ButtonColor = AppColorService.Get("cyanThemeColor"),
                HorizontalOptions = LayoutOptions.End,
                ButtonIconColor = Color.FromHex("#ffffff"),
                WidthRequest = 70,
                HeightRequest = 70
            });

            keyboardButton.Children.Add(new Extentions.FloatingActionButton.ActionButton()
            {
                AutomationId = "ValidateLogIn",
                Command = ViewModel.OnClickScanKeyboardButton,
                ButtonIcon = "md-keyboard",
                ButtonColor = AppColorService.Get("cyanThemeColor"),
                HorizontalOptions = LayoutOptions.End,
                ButtonIconColor = Color.FromHex("#ffffff"),
                WidthRequest = 70,
                HeightRequest = 70
            });

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AppSetup.SetTheme(AppColorService.Get("blueThemeColor"), AppColorService.Get("blueDarkColor"));
            // The subscription is added on each appearance, before the first await, and removed in
            // OnDisappearing. The pair keeps at most one handler per page, so one sync end triggers
            // one refresh.
            MessagingCenter.Subscribe<SynchronizationPopupPage>(this, "EndSync", async (obj) =>
            {
                try
                {
                    // Runs whenever SynchronizationPopupPage sends "EndSync". Exceptions are
                    // caught inside the lambda because an async handler has no caller that could
                    // observe them.
                    await ViewModel.InitializeNotifications();
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            });

            try
            {
                // Runs on every appearance, not just the first. Failures are passed to
                // ExceptionHandler so that the tile resizing below still happens.
                await ViewModel.InitializeNotifications();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            {
                // Tiles are resized from their current rendered Width, after the await. Height is
                // 81.25% of width, so a Width of 160 gives 160 - 30 = 130, the same height set in
                // the constructor.
                instrumentsButton.ButtonHeight = (int)(instrumentsButton.Width - instrumentsButton.Width * .1875);
                // Icon size is recomputed only on Android; on other platforms the margin uses
                // whatever ButtonIconSize the button already has. For a width of 160, the icon is
                // (int)28.0 = 28 and the margin is (int)(28 * .1786) = 5.
                if (Device.RuntimePlatform == "Android") instrumentsButton.ButtonIconSize = (int)(instrumentsButton.Width * .175);
                instrumentsButton.ButtonMargin = (int)(instrumentsButton.ButtonIconSize * .1786);

                inventoryButton.ButtonHeight = (int)(inventoryButton.Width - inventoryButton.Width * .1875);
                if (Device.RuntimePlatform == "Android") inventoryButton.ButtonIconSize = (int)(inventoryButton.Width * .175);
                inventoryButton.ButtonMargin = (int)(inventoryButton.ButtonIconSize * .1786);

                interventionButton.ButtonHeight = (int)(interventionButton.Width - interventionButton.Width * .1875);
                if (Device.RuntimePlatform == "Android") interventionButton.ButtonIconSize = (int)(interventionButton.Width * .175);
                interventionButton.ButtonMargin = (int)(interventionButton.ButtonIconSize * .1786);

                historyButton.ButtonHeight = (int)(historyButton.Width - historyButton.Width * .1875);
                if (Device.RuntimePlatform == "Android") historyButton.ButtonIconSize = (int)(historyButton.Width * .175);
                historyButton.ButtonMargin = (int)(historyButton.ButtonIconSize * .1786);
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this, a page that is no longer shown would still reload its notifications
            // whenever a synchronization ends.
            MessagingCenter.Unsubscribe<SynchronizationPopupPage>(this, "EndSync");
        }

        private void _OnclickButtonNotifications(object sender, EventArgs e)
        {
            // Navigation is left to the view model, which holds the page's Navigation handed over
            // at construction.
            ViewModel.GoToNotificationsPage();
        }
    }
}
