/*
 * A Xamarin.Forms view for the intervention request form that takes a
 * PreferencesInterventionViewModel as its binding context and gives it OnProviderSet as a
 * callback. Focusing the provider entry opens a modal provider list, and the view model's locker
 * gates the push. Once a provider is set, the callback or a text change on the entry reloads the
 * provider details. Choosing a sender copies its last and first name into the view model. Each
 * handler sends exceptions to ExceptionHandler.
 */
using MITEVEX.Custom;
using MITEVEX.Views.InterventionRequest;
using Autofac;
using Newtonsoft.Json;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Exceptions;
using Plugin.Connectivity;
using Acr.UserDialogs;
using MITEVEX.Models;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Settings;

namespace MITEVEX.Views.Settings.PreferencesIntervention
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class InterventionRequestFormView : ContentView
  {
    // ---------------------
    // Properties
    // ---------------------

        public InterventionRequestViewModel ParentViewModel;

        public PreferencesInterventionViewModel ViewModel
        {
            get { return BindingContext as PreferencesInterventionViewModel; }
            set { BindingContext = value; }
        }

        public InterventionRequestFormView(PreferencesInterventionViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            // This is wired only after ViewModel is assigned, because the getter reads
            // BindingContext and is null before that.
            ViewModel.OnProviderSet = OnProviderSet;

        }

        /// <summary>
        /// Action to update info provider after choose a provider in RepairerListView
        /// </summary>
        public async void OnProviderSet()
        {
            try
            {
               
                // No provider chosen yet means there are no details to load.
                if (ViewModel.Provider != null)
                {
                    await ViewModel.SetProviderDetails();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Action to change senders fields when choose a sender
        /// </summary>
        private async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null selection, such as a cleared picker, returns before any update.
                var selectedSender = (MITEVEX.Models.InterventionRequest.Sender)(sender as Picker).SelectedItem;

                if(selectedSender == null)
                {
                    return;
                }

                await ViewModel.UpdateSenderAttributes(selectedSender.LastName, selectedSender.FirstName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // The entry is unfocused at once, so it acts only as a trigger for the provider
                // list.
                ProviderEntry.Unfocus();
                // The modal is pushed only when doLock returns true.
                if (ViewModel.locker.doLock())
                {
                    Navigation.PushModalAsync(new InterventionRequest_Prestataires(ViewModel));
                }
            }
            catch (Exception ex)
            {
                // Releasing the lock on failure lets a later focus try the push again.
                ViewModel.locker.unlock();
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void ProviderEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (ViewModel.Provider != null)
                {
                    UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                    await ViewModel.SetProviderDetails();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Hide runs even when no provider was set and no loader was shown, and it is
                // posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Loading().Hide();
                });
            }
        }
    }
}
