/*
 * Shows the user's scan history as a list and opens an instrument page when a scan in the list is
 * tapped. The view model is the binding context and holds the Scans collection. The page connects
 * the date picker, the refresh command and a last-item trigger to that view model. UpdateScansList
 * fetches scans on a background task behind a loading dialog, and an "EndSync" message clears the
 * list and reloads it. A Locker gates taps: a page opens only when locker.doLock() succeeds, and
 * the lock is released in OnAppearing or when opening fails.
 */
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Autofac;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Windows.Input;
using MITEVEX.Helpers;
using MITEVEX.ViewModels;

namespace MITEVEX.Views.ScanHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanHistoryAll : ContentPage
    {
        private OpenInstrumentHelper openInstru;
        protected Locker locker;


        public ScanHistoryViewModel ViewModel
        {
            get => BindingContext as ScanHistoryViewModel;
            set => BindingContext = value;
        }


        public ICommand OpenDatePickerCommand { get; private set; }

        public ScanHistoryAll(ScanHistoryViewModel viewModel)
        {
            ViewModel = viewModel;

            InitializeComponent();

            Icon = "md-view-module";

            // The helper is resolved with this page's Navigation passed as its "navigation"
            // parameter.
            openInstru = AppContainer.Container.Resolve<OpenInstrumentHelper>(new NamedParameter("navigation", this.Navigation));

            locker = new Locker();

            this.HistoryDatePicker.MaximumDate = DateTime.Today;
            // The picker rejects future dates, and its selection goes straight to the view model
            // handler.
            this.HistoryDatePicker.DateSelected += this.ViewModel.HistoryDatePicker_DateSelected;

            // When the last scan scrolls into view, a list refresh starts, unless scans are
            // already refreshing.
            this.ScannedBarcodes.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
            {
                if (ViewModel.AreMyScansRefreshing)
                    return;
                if (e.Item == ViewModel.Scans[ViewModel.Scans.Count - 1])
                {
                    this.ScannedBarcodes.BeginRefresh();
                }
            };

            // The command is set before the first load, so a refresh of the list reloads through
            // UpdateScansList.
            ViewModel.RefreshScansCommand = new Command(UpdateScansList);
            UpdateScansList();

        } 


        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppSetup.SetTheme(Services.AppColorService.Get("purpleThemeColor"), Services.AppColorService.Get("purpleDarkColor"));

            // This subscription pairs with the Unsubscribe in OnDisappearing, so the page listens
            // for sync completion only while it is shown.
            MessagingCenter.Subscribe<Synchronizations.SynchronizationPopupPage>(this, "EndSync", (obj) =>
            {
                try
                {
                    ViewModel.Scans.Clear();
                    UpdateScansList();
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            });

            // Releasing the lock here lets taps open an instrument again after returning from one.
            locker.unlock();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Synchronizations.SynchronizationPopupPage>(this, "EndSync");

        }

        protected async void OnBarcodeClicked(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection lets the same row raise the event again on its next tap.
                var selectedScan = e.SelectedItem as ThreeLinesWithLeftIconCardItemModel;
                ((ListView)sender).SelectedItem = null;

                if (selectedScan == null || !((Models.Scan)selectedScan.Model).IsInPerimeter)
                    return;

                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {

                    Instrument instrument = await scope.Resolve<IInstrumentService>().GetInstrumentByMarquage(((Models.Scan)selectedScan.Model).Marquage, ScanService.BarcodeTypeToSearch.Marquage, true);

                    if (locker.doLock())
                        await openInstru.OpenInstrumentPage(instrument);

                }
            }
            catch (Exception ex)
            {
                // Unlocking on failure keeps later taps from staying blocked.
                locker.unlock();
                ExceptionHandler.HandleException(ex);
            }
        }

        protected void OnDatePickerClicked(object sender, EventArgs e)
        {
            HistoryDatePicker.Focus();
        }

        protected void OnRemoveDateFilterClicked(object sender, EventArgs e)
        {
            // DateTime.MinValue is the value that removes the date filter.
            ViewModel.DateFilter = DateTime.MinValue;
        }

        void UpdateScansList()
        {
            // The list's own spinner is stopped, and the loading dialog shows progress instead.
            ScannedBarcodes.IsRefreshing = false;
            // StartNew does not await the async lambda, so this method returns at once and errors
            // are handled inside the lambda.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);

                    await ViewModel.FetchScans(false);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    // The dialog is hidden whether or not the fetch succeeded.
                    UserDialogs.Instance.Loading().Hide();
                }
            });
        }
    }
}
