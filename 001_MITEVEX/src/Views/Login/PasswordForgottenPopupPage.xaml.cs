/*
 * Forgotten-password popup that fills its labels from localized resources, shares the login view
 * model as binding context, opens a mail draft when the email label is tapped, and closes from its
 * button.
 */
using System;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels;
using MITEVEX.Services;


namespace MITEVEX.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordForgottenPopupPage
    {
        public PasswordForgottenPopupPage(LoginViewModel loginViewModel)
        {
            InitializeComponent();

            BindingContext = loginViewModel;

            Title.Text = AppResources.TITLE_FORGOTTEN_PASSWORD;
            Message.Text = AppResources.MESSAGE_FORGOTTEN_PASSWORD;
            Email.Text = AppResources.EMAIL_FORGOTTEN_PASSWORD;
            CloseButton.Text = AppResources.COMMON_CLOSE;

            // A label has no click event, so a tap recognizer makes the email address respond to
            // touch.
            TapGestureRecognizer emailTap = new TapGestureRecognizer();
            emailTap.Tapped += _emailLabelTapped;
            Email.GestureRecognizers.Add(emailTap);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Pops every popup on the stack, not only this one, with animation turned off.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAllPopupAsync(false);
        }

        private void _emailLabelTapped(object sender, EventArgs e)
        {
            // The displayed address is also the mail recipient, so changing that resource changes
            // both.
            Device.OpenUri(new Uri("mailto:" + AppResources.EMAIL_FORGOTTEN_PASSWORD));
        }
    }
}
