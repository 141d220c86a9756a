/*
 * Backs the scan page, whose view model is resolved from the Autofac container and whose list
 * shows card items. Removing an instrument goes through a confirmation popup. Tapping a card looks
 * up the instrument by the card's marking and opens it through the instrument-opening helper. A
 * shared Locker keeps these actions from overlapping: each one takes the lock with doLock before
 * acting. The lock is released when the popup closes, when an exception is caught, or when this
 * page appears again.
 */
using System;
using MITEVEX.Constants;
using MITEVEX.Models;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Components;
using MITEVEX.Views.Components;
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Scan
{
    public partial class ScanPage : ScannablePage
    {
        public ScanPageViewModel viewModel
        {
            get
            {
                return BindingContext as ScanPageViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        /// <summary>
        /// Guards the remove and open actions. OnAppearing releases it, so a lock left held by
        /// opening an instrument page ends when this page is shown again.
        /// </summary>
        protected Helpers.Locker locker;

        private Helpers.OpenInstrumentHelper openInstru;

        private ScanMethod homeScanMethod;

        /// <summary>
        /// Runs the parameterless constructor first, so the view model, helper and locker already
        /// exist when scanFromHome is called.
        /// </summary>
        public ScanPage(ScanMethod scanMethod) : this() {
            scanFromHome(scanMethod);
        }

        public ScanPage()
        {
            InitializeComponent();

            viewModel = AppContainer.Container.Resolve<ScanPageViewModel>();

            viewModel.RemoveInstrumentCommand = new Command<string>(async (barcode) =>
            {
                await _handleRemoveActionButton(barcode);
            });

            // The named parameter binds this page's Navigation to the helper's constructor
            // argument called navigation.
            openInstru = AppContainer.Container.Resolve<Helpers.OpenInstrumentHelper>(new NamedParameter("navigation", Navigation));
            locker = new Helpers.Locker();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppSetup.SetTheme(
                AppColorService.Get("cyanThemeColor"),
                AppColorService.Get("cyanDarkColor")
            );

            locker.unlock();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async System.Threading.Tasks.Task _handleRemoveActionButton(string barcode)
        {
            try {
                if (locker.doLock()) {
                    // An empty barcode releases the lock at once, because no popup will be shown
                    // to release it later.
                    if (string.Empty == barcode) {
                        locker.unlock();
                        return;
                    }

                    var popup = new Views.Components.ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_DELETE_INSTRUMENT_INVENTORY, "", "");
                    // The lock stays held while the popup is open. Either button releases it, and
                    // only confirming removes the barcode from the selection.
                    popup.OnValidate += () =>
                    {
                        viewModel.RemoveInstrumentFromSelected(barcode);
                        locker.unlock();
                    };
                    popup.OnCancel += () =>
                    {
                        locker.unlock();
                    };
                    await Navigation.PushPopupAsync(popup);
                }
            }
            catch(Exception e)
            {
                // The lock is released on failure so that later actions are not blocked.
                locker.unlock();
                Exceptions.ExceptionHandler.HandleException(e);
            }
        }

        protected async void OnInstrumentSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try {
                CardItem item = (CardItem)e.SelectedItem;
                (sender as ListView).SelectedItem = null;

                // Clearing SelectedItem above raises this handler again with a null item, which
                // returns here. Cards whose ExtraData holds any true value are also skipped.
                if (item == null || item.ExtraData.ContainsValue(true) || ViewModel.AccessLevelRequired < BusinessConstants.InstrumentAccess.U_LEVEL)
                {
                    return;
                }

                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var instrumentService = scope.Resolve<IInstrumentService>();
                    // The card's TertiaryField is searched as a marking barcode.
                    Models.Instrument instrument = await instrumentService.GetInstrumentByMarquage(item.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);
                    // When the lock is taken, it stays held while the instrument page is open and
                    // is released by OnAppearing when this page returns.
                    if (locker.doLock())
                    {
                        await openInstru.OpenInstrumentPage(instrument);
                    }
                }

                (sender as ListView).SelectedItem = null;
            }
            catch (Exception ex) {
                locker.unlock();
                Exceptions.ExceptionHandler.HandleException(ex);
            }

        }

    }
}
