/*
 * Runs the inventory filter screen. The constructor resolves the view model from the container,
 * passing this page's Navigation, and binds it. Each time the page appears, instruments are
 * reloaded behind a loading dialog. When the last list element scrolls into view, the list starts
 * a refresh. A new search during an inventory in progress asks for confirmation and empties the
 * inventory first, and the action button goes to verification after a warning when the count is
 * high. Tapping a card looks up its instrument and opens it, and a shared Locker guards that open.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels.Inventory;
using MITEVEX.Views.Components;
using Autofac;
using Plugin.Iconize;
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace MITEVEX.Views.Intervention.InventoryIntervention
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryFilterPage : ActionButtonPage
    {

        public InventoryFilterViewModel ViewModel
        {
            // The `as` cast makes this return null if BindingContext has been set to an object of
            // another type.
            get => BindingContext as InventoryFilterViewModel;
            set => BindingContext = value;
        }
        protected Locker locker;
        private OpenInstrumentHelper openInstru;

        public InventoryFilterPage ()
        {
            // The named "navigation" parameter hands this page's Navigation to the view model, so
            // pages it opens are pushed on this page's stack.
            ViewModel = AppContainer.Container.Resolve<InventoryFilterViewModel>(new NamedParameter("navigation", Navigation));
            ButtonColor = AppColorService.Get("greenThemeColor");
            ButtonIcon = "md-playlist-add-check";

            InitializeComponent();

            openInstru = AppContainer.Container.Resolve<OpenInstrumentHelper>(new NamedParameter("navigation", Navigation));

            locker = new Locker();
            ViewModel.FirstAppearing = true;
            InventoryItemListView.ItemAppearing += (sender, e) =>
            {
                // While a refresh runs, appearing items start nothing, so the last row cannot
                // start a second refresh.
                if (ViewModel.IsRefreshing)
                    return;
                // Only the final element of ViewElementsList starts a refresh, which makes
                // scrolling to the bottom load more.
                if (e.Item == ViewModel.ViewElementsList[ViewModel.ViewElementsList.Count - 1])
                {
                    InventoryItemListView.BeginRefresh();
                }
            };
            // Clearing the selection lets the same row be tapped again.
            InventoryItemListView.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();
            AppSetup.SetTheme(AppColorService.Get("greenThemeColor"), AppColorService.Get("greenDarkColor"));
            // The lock is released on every appearance, so returning from an opened instrument
            // page allows the next tap to open one.
            locker.unlock();
            // A load already running makes this appearance skip loading.
            if (IsBusy == true)
                return;
            try
            {
                IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                await ViewModel.LoadInstruments(reset : false);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on success and on failure alike, so the busy flag and the loading dialog
                // never stay stuck.
                IsBusy = false;
                UserDialogs.Instance.Loading().Hide();
            }
        }

        public async void OnClickedSearchEngine(object sender, EventArgs e)
        {
            if (ViewModel.InventoryInProgress)
            {
                var popup = new ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_NEW_INVENTORY, "", "");
                // Runs only on confirmation. The inventory is emptied before the filtering page
                // opens.
                popup.OnValidate += async () =>
                {
                    await ViewModel.EmptyInventory();
                    await ViewModel.OpenFilteringPage();
                };

                await Navigation.PushPopupAsync(popup);
            }
            else
            {
                await ViewModel.OpenFilteringPage();
            }
        }


        protected override async void HandleActionButton()
        {
            // For example, 1000 instruments go straight to verification, while 1001 first show the
            // big-inventory warning.
            if (ViewModel.InstrumentsCount <= 1000)
                await ViewModel.GoToVerificationInventoryPage();
            else
            {
                var popup = new ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_BIG_INVENTORY, AppResources.CONTINUE, "");
                popup.OnValidate += async () =>
                {
                    await ViewModel.GoToVerificationInventoryPage();
                };

                await Navigation.PushPopupAsync(popup);
            }
        }

        protected async void OnInstrumentClicked(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (CardItem)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                // Setting SelectedItem to null raises ItemSelected again with a null item, and
                // this return ignores that second event.
                if (item == null)
                    return;
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var instrService = scope.Resolve<IInstrumentService>();
                    Instrument instru = await instrService.GetInstrumentByMarquage(item.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);
                    // The instrument page opens only when doLock() returns true, so taps while the
                    // lock is held open nothing.
                    if (locker.doLock() == true)
                        await openInstru.OpenInstrumentPage(instru);
                }
            }
            catch (Exception e2)
            {
                // Releasing the lock on failure keeps later taps able to open an instrument.
                locker.unlock();
                ExceptionHandler.HandleException(e2);
            }
        }
    }
}
