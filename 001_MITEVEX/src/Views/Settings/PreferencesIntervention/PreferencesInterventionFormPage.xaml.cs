/*
 * Shows the form for one intervention preferences request and routes its buttons to the shared
 * view model. The constructor binds the view model, attaches the request, then adds a form view
 * built on that same view model. On first appearance it loads form data, restores a saved form
 * when the request has a save name, and marks the view model initialized, all behind a loading
 * dialog. Save and delete call the view model, delete only when online and after confirmation.
 */
using Acr.UserDialogs;
using MITEVEX.Custom;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models.Settings;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Settings;
using MITEVEX.Views.Components;
using Autofac;
using Newtonsoft.Json;
using NGraphics;
using Plugin.Iconize;
using Plugin.Iconize.Material;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Settings.PreferencesIntervention
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferencesInterventionFormPage : ContentPage
    {
        public PreferencesInterventionViewModel ViewModel
        {
            // Uses "as", so this returns null if BindingContext holds another type.
            get { return BindingContext as PreferencesInterventionViewModel; }
            set { BindingContext = value; }
        }

        public PreferencesInterventionFormPage(PreferencesInterventionViewModel viewModel, PreferencesInterventionRequest preferencesInterventionRequest)
        {
            this.InitializeComponent();

            ViewModel = viewModel;
            // The request is attached before the form view is created, so the view model already
            // carries it when that view is built.
            ViewModel.PreferencesInterventionRequest = preferencesInterventionRequest;
            MainStackLayout.Children.Add(new InterventionRequestFormView(ViewModel));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                this.IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING, null, null, true);

                // OnAppearing can run each time the page is shown again, so the flag keeps form
                // data from loading more than once.
                if (!ViewModel.IsInitialized)
                {
                    await ViewModel.InitializeFormData();

                    if(ViewModel.PreferencesInterventionRequest.SaveName != null)
                    {
                        ViewModel.InitializeSavedForm();
                    }

                    ViewModel.IsInitialized = true;
                }

                // Runs on every appearance, but is skipped if initialization throws, since control
                // jumps to the catch.
                ViewModel.locker.unlock();
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The finally block hides the loading dialog on success and on failure alike.
                this.IsBusy = false;
                UserDialogs.Instance.Loading().Hide();
            }
        }

        void DeletePreferencesButton_Clicked(object sender, EventArgs e)
        {
            // Checked before the popup, so no confirmation is offered while offline.
            if (!ConnectivityChecker.Instance.IsConnected())
            {
                App.UserMessages.ShowErrorMessage(AppResources.CONNECT_TO_NETWORK);
                return;
            }
            var deleteConfirmationPopup = new ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_DELETE_INSTRUMENT_INVENTORY, "", "");
            // The delete call runs only once the user confirms; it passes its own exceptions to
            // ExceptionHandler.
            deleteConfirmationPopup.OnValidate += async () =>
            {
                await ViewModel.DeletePreferencesInterventionRequest();
            };
            Navigation.PushPopupAsync(deleteConfirmationPopup);
        }

        async void SavePreferencesButton_Clicked(object sender, EventArgs e)
        {
            // An async void handler has no caller to receive exceptions, so they are handled here.
            try
            {
                await ViewModel.SavePreferencesInterventionRequest();
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
