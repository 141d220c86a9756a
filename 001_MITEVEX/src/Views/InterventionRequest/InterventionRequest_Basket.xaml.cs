/*
 * Runs the basket step of an intervention request. The page resolves a shared
 * InterventionRequestViewModel from the Autofac container and shows its BasketViewModel. From
 * there the user can fill the selection through a search page, open an instrument's details, or go
 * on to the prestation step. Initialization runs when the page appears and again on every internet
 * status change, and it calls the view model's initializer only when online. Offline, the page
 * shows the offline message and switches off the next-page command, the manage button and the FAB.
 * A Locker gates the navigation handlers; it is released after each initialization and in every
 * handler's catch block.
 */
using System;
using System.Collections.Generic;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using MITEVEX.Views.SearchEngine;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.InterventionRequest;
using Acr.UserDialogs;
using System.Threading.Tasks;
using MITEVEX.Events;
using Autofac;

namespace MITEVEX.Views.InterventionRequest
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class InterventionRequest_Basket : ScannablePage_4_buttons
    {

        private InterventionRequestViewModel _interventionRequestViewModel;
        public new BasketViewModel ViewModel
        {
            get { return base.ViewModel as BasketViewModel; }
            set { base.ViewModel = value; }
        }

		protected Helpers.Locker locker;
		private OpenInstrumentHelper openInstru;
		         
        public InterventionRequest_Basket()
		{
            _interventionRequestViewModel = AppContainer.Container.Resolve<InterventionRequestViewModel>(new NamedParameter("navigation", Navigation));

            ViewModel = _interventionRequestViewModel.BasketViewModel;

            // Sets the offline message from the current connectivity before the first
            // initialization runs.
            ViewModel.HideOfflineMessage = _interventionRequestViewModel.InternetIsAvailable;

            // The remove command gets the card's barcode string as its parameter.
            ViewModel.RemoveInstrumentCommand = new Command<string>(async barcode => await ViewModel.HandleRemoveActionButton(barcode));

            InitializeComponent();
            // The navbar is the first child of BottomNavbar, which is why _activateIcons and
            // _deactivateIcons cast Children[0] to reach its next-page command.
            BottomNavbar.Children.Add(new BottomNavigationBar(4, 1, true, false, new Command(GoToDefinitionPrestation), AppResources.INTERVENTION_REQUEST_NAVBAR_PRESTATION, ""));

			openInstru = AppContainer.Container.Resolve<OpenInstrumentHelper> (new NamedParameter ("navigation", Navigation));
            locker = new Locker();

            // Each connectivity change reruns the same initialization, so going online after an
            // offline start initializes the request and reactivates the icons.
            _interventionRequestViewModel.OnInternetStatusChange += async (BooleanEventArgs args) =>
            {
                await _initializedPage();
            };
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AppSetup.SetTheme(AppColorService.Get("orangeThemeColor"), AppColorService.Get("orangeDarkColor"));
            // Skips initialization while one is running, so an appearance during a status-change
            // reload does not start a second one.
            if (IsBusy) { return; }
            await _initializedPage();
        }
        private async Task _initializedPage()
        {
            try
            {
                IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                // Once the view model is initialized, only the finally block runs, and the icons
                // keep the state an earlier call gave them.
                if (!_interventionRequestViewModel.IsInitialized)
                {
                    if (_interventionRequestViewModel.InternetIsAvailable)
                    {
                        ViewModel.HideOfflineMessage = true; 
                        await _interventionRequestViewModel.InitializeInterventionRequest();
                        _activateIcons();
                    }
                    else
                    {
                        ViewModel.HideOfflineMessage = false;
                        _deactivateIcons();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // The finally block hides the loading dialog and releases both lockers even when
                // initialization throws.
                UserDialogs.Instance.Loading().Hide();
                IsBusy = false;
                locker.unlock();
                ViewModel.CommentPopupLocker.unlock();
            }
        }
        protected override async void GoToSearchPage()
        {

            try
            {
                // The current selection is passed in so the search page opens with those
                // instruments already chosen.
                List<Instrument> instrumentSelectedList = await ViewModel.GetInstrumentSelectedFromCardList();
                InterventionRequest_SearchPage searchPage = new InterventionRequest_SearchPage(instrumentSelectedList);

                // Validation replaces the whole selection: the list is cleared and each returned
                // instrument is added again.
                searchPage.OnValidate += delegate (List<Instrument> selectedInstrumentsList)
                {
                    ViewModel.SelectedInstruments.Clear();
                    foreach (Instrument instrument in selectedInstrumentsList)
                    {
                        ViewModel.AddInstrumentToSelectedInstruments(instrument);
                    }
                };

                await Navigation.PushAsync(searchPage);
            }
            catch (Exception e)
            {
				// Releases the locker after a failed push so later taps are not blocked.
				locker.unlock ();
                ExceptionHandler.HandleException(e);
            }
        }

        public async void OnClickedInterventionRequestManagePage(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Manage_InterventionRequest());
        }

        public void GoToDefinitionPrestation()
        {
            try
            {
                if (locker.doLock())
                {
                    // With zero instruments selected, the thrown CustomException goes to the catch
                    // block, which unlocks and hands the exception to ExceptionHandler.
                    if (ViewModel.SelectedInstruments.Count > 0)
                    {
                        InterventionRequest_Prestation prestationPage = new InterventionRequest_Prestation(_interventionRequestViewModel);
                        Navigation.PushAsync(prestationPage);
                    }
                    else
                    {
                        throw new CustomException("no instrument selected", AppResources.INTERVENTION_REQUEST_NO_INSTRUMENT_SELECTED);
                    }
                }
            }
            catch (Exception e)
            {
                locker.unlock();
                ExceptionHandler.HandleException(e);
            }
        }
        

        private void _activateIcons()
        {
            ((BottomNavigationBar)BottomNavbar.Children[0]).ViewModel.OpenNextPageCommand = new Command( GoToDefinitionPrestation);
            ManageInterventionButton.IsVisible = true;
            IsFABEnable(true);
        }

        private void _deactivateIcons()
        {
            ((BottomNavigationBar)BottomNavbar.Children[0]).ViewModel.OpenNextPageCommand = null;
            ManageInterventionButton.IsVisible = false;
            IsFABEnable(false);
        }

        protected async void OnInstrumentSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
				var instrument = (CardItemWithTwoActions)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                if (instrument == null) { return; }
				// The lifetime scope supplies the instrument service for this single lookup and is
				// disposed afterwards.
				using (var scope = AppContainer.Container.BeginLifetimeScope())
				{
					var instrumentService = scope.Resolve<IInstrumentService>();
					// The card's TertiaryField is searched as a Marquage barcode.
					Instrument instrumentDetails = await instrumentService.GetInstrumentByMarquage(instrument.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);

					// The lookup runs before the lock check, so a second tap while locked still
					// queries the service but opens no page.
					if (locker.doLock())
					{
						await openInstru.OpenInstrumentPage(instrumentDetails);
					}
                }
				((ListView)sender).SelectedItem = null;
			}
            catch (Exception ex)
            {
				locker.unlock ();
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
