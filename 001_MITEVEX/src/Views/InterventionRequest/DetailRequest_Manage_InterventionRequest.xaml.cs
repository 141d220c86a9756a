/*
 * Shows a popup listing the instruments of an intervention request and lets the user open one of
 * them. On each appearance, each marking in the request model is looked up on the server and
 * added, with its designation, to the bound Instruments collection. Any failed lookup ends the
 * loop and goes to the shared exception handler. Selecting a row fetches that instrument by
 * marking, closes all popups and opens its page through the helper. The locker, reset in
 * OnAppearing, guards that navigation.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Services;
using static MITEVEX.Services.ScanService;
using MITEVEX.Views.Main;
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InterventionRequest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailRequest_Manage_InterventionRequest : PopupPage
    {
        private HistoryInterventionRequest _modelInstance;
        //Gestion du spam clic
        protected Locker locker;
        private OpenInstrumentHelper openInstru;
        public string RequestNumber { get; set; }
        public ObservableCollection<DetailRequest_Instument> Instruments { get; set; }

        public DetailRequest_Manage_InterventionRequest(HistoryInterventionRequest model)
        {
            this._modelInstance = model;
            // The page is its own binding context, so the XAML binds RequestNumber and Instruments
            // directly.
            this.BindingContext = this;
            // Built with the navigation of the main page's detail, so the instrument page opens
            // there and not on the popup stack; the cast expects the main page to be a MainPage.
            openInstru = AppContainer.Container.Resolve<OpenInstrumentHelper>(new NamedParameter("navigation", ((MainPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation));
            locker = new Locker();
            RequestNumber = model.RequestNumber;
            Instruments = new ObservableCollection<DetailRequest_Instument>();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance so a lock left by an earlier selection does not block
            // taps.
            locker.unlock();
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    IInstrumentService instrumentService = scope.Resolve<IInstrumentService>();
                    foreach (var marquage in _modelInstance.Instruments)
                    {
                        // Lookups are awaited one at a time, so rows are added in the request's
                        // order.
                        var inst = await instrumentService.GetInstrumentByBarcodeFromServer(marquage, BarcodeTypeToSearch.All);
                        Instruments.Add(new DetailRequest_Instument()
                        {
                            Marquage = marquage,
                            Designation = inst.Designation
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the loading dialog never stays shown.
                Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(false);
        }

        protected async void OnInstrumentClicked(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DetailRequest_Instument item = (DetailRequest_Instument)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                if (item == null)
                    return;
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    IInstrumentService instrumentService = scope.Resolve<IInstrumentService>();
                    var instrument = await instrumentService.GetInstrumentByMarquage(item.Marquage, BarcodeTypeToSearch.Marquage, true);

                    // Navigation happens only when doLock succeeds; the lock is released only on
                    // failure here or in OnAppearing.
                    if (locker.doLock())
                    {
                        await Navigation.PopAllPopupAsync();
                        await openInstru.OpenInstrumentPage(instrument);
                    }
                }

            }
            catch (Exception ex)
            {
                // Releasing the lock on error lets the user try again.
                locker.unlock();
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Row shown in the list: a marking and the designation found for it.
        /// </summary>
        public class DetailRequest_Instument
        {
            public string Designation { get; set; }
            public string Marquage { get; set; }
        }
    }
}
