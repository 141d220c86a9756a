/*
 * Shows intervention requests in a list that pages in more entries as its last row appears, lets
 * the user filter them by a date no later than today, and opens a details popup for a tapped
 * request. The view model is resolved from the Autofac container with this page's Navigation and
 * serves as the binding context. Each time the page appears, it applies the orange theme, shows a
 * loading dialog while the view model initializes, and reports failures through ExceptionHandler.
 * A Locker shared by OnAppearing and the selection handler keeps taps from opening several popups.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.ViewModels.InterventionRequest;
using Autofac;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InterventionRequest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Manage_InterventionRequest : ContentPage
    {
        /// <summary>
        /// Stored as the BindingContext, so XAML bindings and this property always refer to the
        /// same object; reading returns null if the context holds another type.
        /// </summary>
        public Manage_InterventionRequestViewModel ViewModel
        {
            get { return BindingContext as Manage_InterventionRequestViewModel; }
            set { BindingContext = value; }
        }

        private Locker locker;

        public Manage_InterventionRequest()
        {
            InitializeComponent();

            this.locker = new Locker();

            this.ViewModel = AppContainer.Container.Resolve<Manage_InterventionRequestViewModel>(new NamedParameter("navigation", this.Navigation));


            InterventionRequestList.ItemAppearing += (sender, e) =>
            {
                // While a refresh is running and the list is still empty, no further page is
                // requested.
                if ((this.ViewModel.IsRefreshing && this.ViewModel.RequestsViewElements.Count() == 0))
                {
                    return;
                }

                // Reaching the last element, for example row 20 of 20 (index 19), asks the view
                // model for more elements.
                if (e.Item == this.ViewModel.RequestsViewElements[this.ViewModel.RequestsViewElements.Count() - 1])
                {
                    this.ViewModel.RefreshViewElements();
                }
            };

            // Clearing the selection right after each pick lets the same row be chosen again.
            InterventionRequestList.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            // Keeps the filter from picking a future date.
            FilteringDatePicker.MaximumDate = DateTime.Today;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Unlocking here re-enables card taps when the page reappears.
            this.locker.unlock();

            AppSetup.SetTheme(Services.AppColorService.Get("orangeThemeColor"), Services.AppColorService.Get("orangeDarkColor"));

            try
            {
                Acr.UserDialogs.UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);

                await this.ViewModel.Initialize();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs in finally, so the dialog closes even when Initialize throws.
                Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
            }
        }

        protected void OnDatePickerClicked(object sender, EventArgs e)
        {
            FilteringDatePicker.Focus();
        }

        private void FilteringDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            this.ViewModel.SetFilteringDate(e.NewDate);
        }

        private async void InterventionRequestList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The locker lets only one details popup open at a time; it is unlocked when the popup
            // closes, as the page under a popup does not appear again.
            if (this.locker.doLock())
            {
                if (e.SelectedItem == null)
                {
                    return;
                }

                var view = new DetailRequest_Manage_InterventionRequest((e.SelectedItem as Views.Components.FourLinesWithActionsCardItemModel).Model as Models.InterventionRequest.HistoryInterventionRequest);

                view.Disappearing += (s, a) => this.locker.unlock();
                await this.Navigation.PushPopupAsync(view);
            }
        }
    }
}
