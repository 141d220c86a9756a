/*
 * Shows a notifications page whose view model, resolved from the Autofac container, does the
 * loading, clearing and navigation. On first appearance it loads the modified instruments list.
 * Selecting a card opens its instrument detail only when the Locker's doLock returns true. Each
 * appearance, and any failure to open a detail, calls unlock.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.ViewModels;
using Autofac;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable 1591
namespace MITEVEX.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public Locker Locker;

        public NotificationsViewModel ViewModel
        {
            get { return BindingContext as NotificationsViewModel; }
            set { BindingContext = value; }
        }

        //Constructor of the Page.
        public NotificationsPage()
        {
            InitializeComponent();
            // The page's own Navigation is passed as the constructor parameter named "navigation".
            ViewModel = AppContainer.Container.Resolve<NotificationsViewModel>(new NamedParameter("navigation", Navigation));
            this.Locker = new Locker();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            Locker.unlock();
            try
            {
                // Loading is skipped once the view model reports itself initialized, or while a
                // load is already running.
                if (!this.IsBusy && !this.ViewModel.IsInitialized)
                {
                    this.IsBusy = true;
                    await ViewModel.LoadModifiedInstrumentsList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The finally block clears IsBusy even when loading throws or is skipped.
                this.IsBusy = false;
            }

        }

        public void OnClickClearAllNotifications(object sender, EventArgs e)
        {
            this.ViewModel.ClearAllNotifications();
        }

        async void OnNotificationsItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (CardItem)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                // Clearing SelectedItem above raises this handler again with a null item, which
                // returns here.
                if (item == null)
                    return;
                if (this.Locker.doLock())
                {
                    await this.ViewModel.OpenInstrumentDetail(item);
                }
            }
            catch (Exception ex)
            {
                // Unlocking on failure lets a later selection try again.
                Locker.unlock();
                ExceptionHandler.HandleException(ex);
            }

        }
    }
}
