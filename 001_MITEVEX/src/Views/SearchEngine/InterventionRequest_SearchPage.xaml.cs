/*
 * Shows a list of searchable instruments the user can check and uncheck, then returns the chosen
 * ones to whoever opened the page. The constructor resolves the view model from the container with
 * the incoming basket and this page's navigation, and wires scrolling so that reaching the last
 * card starts a list refresh. Each time the page appears it reapplies the orange theme and reruns
 * the search when the view model asks for it. Tapping a card toggles it in the view model's
 * selection. The action button collects the result from the view model, raises OnValidate and pops
 * the page.
 */
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Services;
using MITEVEX.ViewModels.InterventionRequest;
using MITEVEX.Views.Components;
using MITEVEX.Views.Scan;
using Autofac;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ToolbarItem = Xamarin.Forms.ToolbarItem;

namespace MITEVEX.Views.SearchEngine {
    public partial class InterventionRequest_SearchPage: ActionButtonPage {

        /******************** ATTRIBUTES ********************/

        public delegate void ValidateHandler(List<Instrument> instrumentsList);
        /// <summary>
        /// Raised with the list built by the view model, before the page is popped, so subscribers
        /// get the result while this page is still on the stack.
        /// </summary>
        public event ValidateHandler OnValidate;


        /******************** PROPERTIES ********************/

        public SearchPageViewModel ViewModel {
            // The as-cast gives null when the binding context is not a SearchPageViewModel.
            get { return BindingContext as SearchPageViewModel; }
            set { BindingContext = value; }
        }


        /******************** CONSTRUCTORS ********************/

        public InterventionRequest_SearchPage(List<Instrument> instrumentSelectedList) {

            InitializeComponent();

            // Autofac binds NamedParameter values by constructor parameter name, so these strings
            // must match the view model's parameter names.
            ViewModel = AppContainer.Container.Resolve<SearchPageViewModel>(
                new NamedParameter("selectedInstrumentsBasketList", instrumentSelectedList),
                new NamedParameter("navigation", Navigation)
            );

            // Starting at false lets the first ItemAppearing events reach the bottom-of-list
            // check.
            ViewModel.IsRefreshing = false;

            ButtonColor = AppColorService.Get("orangeThemeColor");
            ButtonIcon = "md-check";

            this.SearchListView.ItemAppearing += (object sender, ItemVisibilityEventArgs e) => {
                // If we already refreshing the list we do nothing
                if (ViewModel.IsRefreshing) return; 

                // We reached the bottom of the list
                if (e.Item == ViewModel.SearchedInstrumentsViewElements[(ViewModel.SearchedInstrumentsViewElements.Count - 1)]) {
                    this.SearchListView.BeginRefresh(); // We do a refresh to load more elements
                }
            };

            // Only iOS swaps in the black toolbar icon variants; other platforms keep the icons
            // declared in XAML.
            switch(Device.RuntimePlatform) {
                case Device.iOS:
                    this.DeselectAllIcon.Icon = "ic_deselect_all_black.png";
                    this.SelectAllIcon.Icon = "ic_select_all_black.png";
                    break;
                default:
                    break;
            }
        }


        /******************** OVERRIDE ********************/

        protected override async void OnAppearing() {
            
            // Set on every appearance so that returning from another page restores this page's
            // colors.
            AppSetup.SetTheme(AppColorService.Get("orangeThemeColor"), AppColorService.Get("orangeDarkColor"));

            try {
                if (ViewModel.ReloadSearchedInstruments) {
                    
                    Acr.UserDialogs.UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                    
                    await ViewModel.InitializeSearch();
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
            finally {
                // Hide runs even when no loading dialog was shown because
                // ReloadSearchedInstruments was false.
                Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
            }
        }


        /******************** EVENTS ********************/

        public async void GoToInstrumentsSearchFiltersPage(object sender, EventArgs e) {
            
            try {
                await ViewModel.OpenFilteringPage();
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
        }

        public async void AddSelectedSearchedInstrumentToSelectedInstruments() {

            try {
                // IsBusy stays true for the whole add-and-pop sequence and is reset in finally,
                // whether it succeeds or fails.
                IsBusy = true;

                Acr.UserDialogs.UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);

                List<Instrument> instrumentsList = await ViewModel.AddSelectedSearchedInstrumentsToSelectedInstruments();
                // With no subscriber the null-conditional skips the call, but the page still pops.
                OnValidate?.Invoke(instrumentsList);

                await Navigation.PopAsync();
            }
            catch (Exception ex) {
                // On failure PopAsync is skipped and the page stays open.
                ExceptionHandler.HandleException(ex);
            }
            finally {
                IsBusy = false;
                Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
            }
        }

        protected async void OnInstrumentSelected(object sender, SelectedItemChangedEventArgs e) {

            try {
                
                Models.CheckableCardItem selectedCardInstrument = (Models.CheckableCardItem)e.SelectedItem;
                // Clearing SelectedItem below fires this handler again with a null item, which
                // returns here; cards the access check rejects are also ignored.
                if (selectedCardInstrument == null || !await ViewModel.GetAccessLevelRight((Instrument)selectedCardInstrument.Model)) {
                    return;
                }
                
                // The card's state before the flip decides the operation: an unchecked card is
                // added, a checked one removed.
                if (!selectedCardInstrument.IsSelected) {
                    ViewModel.SelectedInstruments.Add((Instrument)selectedCardInstrument.Model);
                }
                else {
                    ViewModel.SelectedInstruments.Remove((Instrument)selectedCardInstrument.Model);
                }

                // Flipping after the list update keeps the card and SelectedInstruments in step;
                // clearing the selection lets the same card be tapped again.
                selectedCardInstrument.IsSelected = !selectedCardInstrument.IsSelected;
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The call is async void, so the action button does not wait for it; errors are handled
        /// inside.
        /// </summary>
        protected override void HandleActionButton() {
            this.AddSelectedSearchedInstrumentToSelectedInstruments();
        }
    }
}
