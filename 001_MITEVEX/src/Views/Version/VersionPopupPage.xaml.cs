/*
 * Shows a popup telling the user a newer version exists, bound to a VersionViewModel built from
 * the version string. Any disappearance of the page raises OnPageDismiss.
 */
using System;
using MITEVEX.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Version
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionPopupPage : PopupPage
    {
        public delegate void VersionPageEvent();
        public event VersionPageEvent OnPageDismiss;

        public VersionViewModel ViewModel {
            get {
                return BindingContext as VersionViewModel;
            }
            set {
                BindingContext = value;
            }
        }

        public VersionPopupPage(string newVersion)
        {
            InitializeComponent();

            this.ViewModel = new VersionViewModel(newVersion);
            this.Title.Text = AppResources.APP_VERSION_CHECKER_TITLE;
            this.OpenLinkButton.Text = AppResources.APP_VERSION_CHECKER_UPDATE;
            this.CloseButton.Text = AppResources.COMMON_CLOSE;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This fires on every disappearance, including the close button below, so subscribers
            // see a single dismissal event.
            OnPageDismiss?.Invoke();
        }

        /// <summary>
        /// PopAllPopupAsync(false) removes every open popup without animation, not only this one;
        /// that leads to OnDisappearing and OnPageDismiss.
        /// </summary>
        async private void CloseButton_Clicked(object sender, EventArgs e) => await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAllPopupAsync(false);
    }
}
