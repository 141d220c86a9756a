/*
 * Lists intervention types and opens the saves page for the type the user taps. The view model is
 * resolved with this page's navigation, fills the types list on each appearance and then unlocks
 * its locker. A tap takes the lock before navigating, so further taps are ignored until the page
 * appears again or the navigation throws.
 */
using MITEVEX.Models;
using MITEVEX.ViewModels.Settings;
using Acr.UserDialogs;
using Autofac;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace MITEVEX.Views.Settings.PreferencesIntervention {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreferencesInterventionTypePage : ContentPage {

        public PreferencesInterventionViewModel ViewModel {
            get { return BindingContext as PreferencesInterventionViewModel; }
            set { BindingContext = value; }
        }

        public PreferencesInterventionTypePage () {
			
            InitializeComponent();
            ViewModel = AppContainer.Container.Resolve<PreferencesInterventionViewModel>(
                new NamedParameter("navigation", Navigation)
            );
		}

        protected override async void OnAppearing() {

            UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);

            await ViewModel.InitializeTypesList();

            // A successful tap leaves the lock held, so unlocking here re-enables taps after
            // returning from the saves page.
            ViewModel.locker.unlock(); // Item tapped not disabled

            UserDialogs.Instance.Loading().Hide();
        }

        private async void TypesListView_ItemTapped(object sender, ItemTappedEventArgs e) {

            try {

                ((ListView)sender).SelectedItem = null;
                // When doLock returns false the tap is dropped, so a second quick tap cannot open
                // a second page.
                if (!ViewModel.locker.doLock()) return;

                Models.InterventionRequest.Type type = (Models.InterventionRequest.Type)e.Item;
                await ViewModel.OpenNextPage(new PreferencesInterventionSavesPage(type));
            }
            catch (Exception ex) {
                // Releases the lock on failure so the list can be tapped again.
                ViewModel.locker.unlock();
                Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

	}
}
