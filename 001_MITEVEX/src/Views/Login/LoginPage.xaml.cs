/*
 * Runs the login screen: it resolves a LoginViewModel from the Autofac container as its binding
 * context and adds a floating validate button. That button's command and the password entry's
 * Completed event both call the view model's login handler. Focus and text events on the login
 * entry drive an autocomplete list whose height follows its item count. On each appearance it sets
 * the theme, loads the autocomplete data, sizes the icon and pushes a popup. In modal mode the
 * login is prefilled from LoggedUser and locked.
 */
using MITEVEX.Exceptions;
using MITEVEX.Extentions;
using MITEVEX.Extentions.FloatingActionButton;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;

namespace MITEVEX.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Height of one autocomplete row: it sizes the list and sets how far the layout shifts up
        /// on focus (two rows, so 60).
        /// </summary>
        private int _heightRowList;
        ActionButton loginActionButton;

        public LoginViewModel ViewModel
        {
            // Yields null if the binding context is not a LoginViewModel, and the handlers below
            // use it without a null check.
            get { return BindingContext as LoginViewModel; }
            set { BindingContext = value; }
        }

        public LoginPage(bool isModal = false)
        {
            _heightRowList = 30;
            InitializeComponent();

            AppVersion.Text = string.Format(AppResources.APP_VERSION);
            passwordLost.Text = string.Format(AppResources.LABEL_FORGOTTEN_PASSWORD);

            // The page's Navigation is passed under the name "navigation" so the resolved view
            // model gets this page's navigation.
            ViewModel = AppContainer.Container.Resolve<LoginViewModel>(new NamedParameter("navigation", Navigation));
            // Must be set before the modal check at the end of the constructor.
            ViewModel._isModal = isModal;

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += _passwordLabelTapped;
            passwordLost.GestureRecognizers.Add(tapGesture);

            loginActionButton = new ActionButton()
            {
                AutomationId = "ValidateLogIn",
                Command = new Command(() =>
                {
                    loginUser();
                }),
                ButtonIcon = "md-done",
                ButtonColor = AppColorService.Get("cyanThemeColor"),
                HorizontalOptions = LayoutOptions.End,
                ButtonIconColor = Color.FromHex("#ffffff"),
                WidthRequest = 60,
                HeightRequest = 60
            };

            loginButton.Children.Add(loginActionButton);

            loginPasswordEntry.Completed += (s, e) =>
            {
                // Pressing return in the password field runs the same command as the button, so
                // both paths submit identically.
                loginActionButton.Command.Execute(null);
            };

            if (ViewModel._isModal)
            {
                // Reads the current user's login, so LoggedUser.user must be set whenever the page
                // is built as modal.
                ViewModel.Login = LoggedUser.user.Login;
                EntryLogin.IsEnabled = false;
            }
        }

        public async void loginUser()
        {
            // Nothing is awaited here, so the call runs synchronously despite the async signature.
            ViewModel._loginButtonTapped();
        }

        protected override async void OnAppearing()
        {
            AppSetup.SetTheme(AppColorService.Get("blueThemeColor"), AppColorService.Get("blueDarkColor"));

            /// Initialize list of users (display automcomplete)
            try
            {
                await ViewModel.InitializeAutocompleteList();
            }
            catch (Exception ex)
            {
                // A failed load is only reported, and the resize and popup below still run.
                ExceptionHandler.HandleException(ex);
            }

            /// Resize icon size according to device resolution
            var widthContent = (Content.Width - 80);
            // Content width minus 80, never below 300: a width of 360 gives 280, raised to 300; a
            // width of 480 gives 400.
            icon.WidthRequest = widthContent > 300 ? widthContent : 300;

            var popup = new NewReactAppPopupPage(ViewModel);
            // Pushed on every appearance, not only the first.
            await Application.Current.MainPage.Navigation.PushPopupAsync(popup, false).ConfigureAwait(true);
        }

        async void _passwordLabelTapped(object sender, EventArgs e)
        {
            // The busy flag stops repeated taps from stacking several popups while one is being
            // pushed.
            if(!IsBusy){
                try {
                    IsBusy = true;
                    var popup = new PasswordForgottenPopupPage(ViewModel);
                    await Application.Current.MainPage.Navigation.PushPopupAsync(popup, false);
                } catch (Exception ex) {
                    ExceptionHandler.HandleException(ex); 
                }
                finally {
                    // Hides any loading dialog whether the push succeeded or threw.
                    Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Entry login Text changed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        private void EntryLogin_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // The list height is recomputed after the command, so it follows the count the command
            // leaves behind.
            ViewModel.TextChangedCommand?.Execute(EntryLogin.Text);

            _setListViewHeight();
        }

        /// <summary>
        /// Entry login got focus
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        private void EntryLogin_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Height is set before the list is shown, and the layout then slides up 60 units over
            // 250 ms.
            _setListViewHeight();

            /// Display autocomplete list
            ViewModel.DisplayAutocompleteList = true;

            /// Move to top when autocompletion list is displayed
            mainLayout.TranslateTo(0, -2 * _heightRowList, 250, null);
        }

        /// <summary>
        /// Entry login lost focus
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        private void EntryLogin_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            /// Hide autocomplete list
            if (ViewModel.Login != null && ViewModel.Login.Length >= 8)
            {
                // The list is hidden only once the login has at least 8 characters, so a null or
                // shorter login keeps it visible.
                ViewModel.DisplayAutocompleteList = false;
            }

            /// Back to initial position
            mainLayout.TranslateTo(0, 0, 250, null);
        }

        /// <summary>
        /// Execute command when item from list is tapped
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        private void NamesListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            // The selection is cleared first so the same row can be tapped again.
            ViewModel.ItemTappedCommand?.Execute(e.Item);
        }

        private void _setListViewHeight()
        {
            // Row count times 30: five entries give 150.
            NamesListView.HeightRequest = ViewModel.AutocompleteList.Count * _heightRowList;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it never leaves this page.
            return true;
        }
    }
}
