/*
 * Shows a warning popup bound to the login view model, with a tappable link and a close button.
 * Tapping the link opens its own label text as a URI in the system browser. Closing removes every
 * open popup, not only this one.
 */
using System;
using MITEVEX.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewReactAppPopupPage : PopupPage
	{
		public NewReactAppPopupPage(LoginViewModel loginViewModel)
		{
			InitializeComponent();
			BindingContext = loginViewModel;

            Title.Text = AppResources.WARNING;
            MessagePart1.Text = AppResources.MESSAGE_NEW_REACT_APP;
            MessagePart2.Text = AppResources.MESSAGE_APP_AND_SCANDIT_ALMOST_UNAVAILABLE;
            // The label shows the same resource string that the tap handler parses as a URI, so
            // the two always match.
            LINK.Text = AppResources.LINK_NEW_REACT_APP;
            CloseButton.Text = AppResources.COMMON_CLOSE;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += _linkLabelTapped;
            LINK.GestureRecognizers.Add(tapGestureRecognizer);
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        async void CloseButton_Clicked(object sender, System.EventArgs e)
        {
            // Passing false pops the popups without animation.
            await Application.Current.MainPage.Navigation.PopAllPopupAsync(false);
        }

        void _linkLabelTapped(object sender, System.EventArgs e)
        {
            // The Uri constructor throws if the resource string is not an absolute URI.
            Device.OpenUri(new Uri(AppResources.LINK_NEW_REACT_APP));
        }
    }
}
