/*
 * Scan-history page that loads scans through ScanHistoryViewModel and lists them with a date
 * filter capped at today. The constructor wires the view model and loads the first page. Reaching
 * the last item while no refresh is running starts the list's refresh, and RefreshScansCommand
 * routes refreshes to UpdateScansList. While the page is visible, an "EndSync" message from
 * SynchronizationPopupPage clears the list and reloads it.
 */
using MITEVEX.Exceptions;
using MITEVEX.ViewModels;
using MITEVEX.Views.Synchronizations;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using Acr.UserDialogs;
using MITEVEX.Services;
using MITEVEX.Helpers;
using Plugin.Connectivity;
using Autofac;

namespace MITEVEX.Views.ScanHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanHistoryOoB : ContentPage
    {
        public ScanHistoryViewModel ViewModel
        {
            get => BindingContext as ScanHistoryViewModel;
            set => BindingContext = value;
        }

        public ScanHistoryOoB(ScanHistoryViewModel viewModel)
        {
            AppSetup.SetTheme(AppColorService.Get("purpleThemeColor"), AppColorService.Get("purpleDarkColor"));
            // Assigned before InitializeComponent so bindings created from the XAML resolve
            // against this view model.
            ViewModel = viewModel;
            InitializeComponent();

            Icon = "md-warning";
            HistoryDatePicker.MaximumDate = DateTime.Today;
            HistoryDatePicker.DateSelected += ViewModel.HistoryDatePicker_DateSelected;
            // Infinite-scroll trigger: when the last item in Scans comes into view, a refresh
            // starts unless one is already running.
            ScannedBarcodes.ItemAppearing += (sender, e) =>
            {
                if (ViewModel.AreMyScansRefreshing)
                    return;
                if (e.Item == ViewModel.Scans[ViewModel.Scans.Count - 1])
                {
                    ScannedBarcodes.BeginRefresh();
                }
            };
            // Every refresh the list runs goes through UpdateScansList.
            ViewModel.RefreshScansCommand = new Command(UpdateScansList);

            UpdateScansList();
        }

        protected void OnDatePickerClicked(object sender, EventArgs e)
        {
            HistoryDatePicker.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so the handler is only active while
            // the page is on screen.
            MessagingCenter.Subscribe<SynchronizationPopupPage>(this, "EndSync", obj =>
            {
                try
                {
                    ViewModel.Scans.Clear();
                    UpdateScansList();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<SynchronizationPopupPage>(this, "EndSync");
        }

        #region Private methods

        private void UpdateScansList()
        {
            // Ends the list's own refresh indicator right away; the loading dialog shows progress
            // instead.
            ScannedBarcodes.IsRefreshing = false;
            // Not awaited, so the caller returns at once while the fetch runs; any exception goes
            // to ExceptionHandler and the dialog is always hidden.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                    await ViewModel.FetchScans(true);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    UserDialogs.Instance.Loading().Hide();
                }
            });
        }
        #endregion
    }
}
