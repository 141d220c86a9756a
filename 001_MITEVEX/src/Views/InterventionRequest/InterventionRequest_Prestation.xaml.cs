/*
 * The first step of an intervention request, where the user fills in the service details through
 * an embedded form bound to the PreferencesInterventionViewModel taken from the request view
 * model. On its first appearance the page loads the type list and the form data once. The type
 * picker reloads the list of saved forms, and the save picker loads one of them into the form. The
 * navigation bar command checks the required fields and pushes the expedition page with the same
 * request view model. A page-level Locker stops repeated navigation and is released each time the
 * page appears again.
 */
using MITEVEX.Models;
using MITEVEX.Models.Settings;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Settings;
using MITEVEX.Views.Components;
using MITEVEX.Views.Settings.PreferencesIntervention;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Services;

namespace MITEVEX.Views.InterventionRequest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterventionRequest_Prestation : ContentPage
    {

        /// <summary>
        /// Backed by BindingContext, so assigning it also rebinds the page's XAML.
        /// </summary>
        public PreferencesInterventionViewModel _preferencesInterventionViewModel
        {
            get => this.BindingContext as PreferencesInterventionViewModel;
            set => this.BindingContext = value;
        }

        private InterventionRequestViewModel _interventionRequestViewModel;
        /// <summary>
        /// Taken by GoToDefinitionExpedition before it pushes the next page, and released in
        /// OnAppearing or when that step throws.
        /// </summary>
        protected Locker locker;
        public InterventionRequest_Prestation(InterventionRequestViewModel viewModel)
        {
            InitializeComponent();

            // The bar's command runs GoToDefinitionExpedition.
            BottomNavbar.Children.Add(new BottomNavigationBar(4, 2, true, true, 
                new Command(
                    GoToDefinitionExpedition), 
                AppResources.INTERVENTION_REQUEST_NAVBAR_EXPEDITION, AppResources.INTERVENTION_REQUEST_NAVBAR_BASKET)
            );

            _interventionRequestViewModel = viewModel;
            locker = new Locker();
            _preferencesInterventionViewModel = _interventionRequestViewModel.PreferencesInterventionViewModel;
            // A new request is created only before initialization, so coming back with the same
            // view model keeps what was entered.
            if (!_preferencesInterventionViewModel.IsInitialized)
            {
                _preferencesInterventionViewModel.PreferencesInterventionRequest = new PreferencesInterventionRequest();
            }

            // Gives the view model a callback for loading provider details.
            _preferencesInterventionViewModel.OnProviderSet = OnProviderSet;
            
            // The form gets the same view model instance, so the form and this page share one
            // state.
            FormStackLayout.Children.Add(new InterventionRequestFormView(_preferencesInterventionViewModel));
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                // Releases both lockers on return from the expedition page or the provider modal,
                // which allows navigating again.
                locker.unlock();
                _preferencesInterventionViewModel.locker.unlock();
                
                //Chargement du picker de type d'intervention
                if (!_preferencesInterventionViewModel.IsInitialized)
                {
                    await _preferencesInterventionViewModel.InitializeTypesList();
                    await _preferencesInterventionViewModel.InitializeFormData();
                    // Set only after both loads succeed, so a failure is retried on the next
                    // appearance.
                    _preferencesInterventionViewModel.IsInitialized = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
                UserDialogs.Instance.Loading().Hide();
                // Attached after loading, so picker changes made during initialization do not
                // reach the handlers. Detaching them in OnDisappearing keeps one subscription per
                // handler.
                PickerSave.SelectedIndexChanged += PickerSave_SelectedIndexChanged;
                PickerType.SelectedIndexChanged += PickerType_SelectedIndexChanged;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            PickerSave.SelectedIndexChanged -= PickerSave_SelectedIndexChanged;
            PickerType.SelectedIndexChanged -= PickerType_SelectedIndexChanged;
        }

        public async void OnProviderSet()
        {
            try
            {
                // Skips the detail lookup when the provider has been cleared.
                if (_preferencesInterventionViewModel.Provider != null)
                {
                    await _preferencesInterventionViewModel.SetProviderDetails();
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        private void GoToDefinitionExpedition()
        {
            try
            {
                // Proceeds only when doLock returns true, so a second tap while locked does
                // nothing.
                if (locker.doLock())
                {
                    // Anything thrown here goes to the catch below, which releases the lock so the
                    // user can retry after correcting the fields.
                    _preferencesInterventionViewModel.CheckRequiredPrestationFields();
                    InterventionRequest_Expedition interventionRequest_Expedition = new InterventionRequest_Expedition(_interventionRequestViewModel);
                    Navigation.PushAsync(interventionRequest_Expedition);
                }
            }
            catch (Exception e)
            {
                locker.unlock();
                ExceptionHandler.HandleException(e);
            }

        }

        //Méthode appellée en cas de changement dans le picker type
        private async void PickerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Reloads the saved forms for the newly chosen type.
                await _preferencesInterventionViewModel.InitializeSavesList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Méthode appellée en cas de changement dans le picker sauvegarde
        private void PickerSave_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing to load when the save picker has no selection.
            if (_preferencesInterventionViewModel.SelectedSave == null)
            {
                return;
            }
            UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
            // Replaces the current request with the saved one before InitializeSavedForm refreshes
            // the form from it.
            _preferencesInterventionViewModel.PreferencesInterventionRequest = _preferencesInterventionViewModel.SelectedSave;
            _preferencesInterventionViewModel.InitializeSavedForm();
            UserDialogs.Instance.Loading().Hide();
        }
    }
}
