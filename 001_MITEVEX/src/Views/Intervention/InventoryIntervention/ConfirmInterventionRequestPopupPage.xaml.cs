/*
 * Shows a popup asking the user to confirm an intervention request, bound to a view model built
 * from the number of selected instruments and the chosen intervention type's name. Confirming
 * calls the shared response view model to create the request behind a loading overlay, passes any
 * failure to the exception handler, and then closes the popup either way.
 */
using System;
using Acr.UserDialogs;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.InterventionRequest;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace MITEVEX.Views.Intervention.InventoryIntervention
{
    public partial class ConfirmInterventionRequestPopupPage : PopupPage
    {
        private ResponseViewModel _responseViewModel;
        private ConfirmInterventionRequestViewModel confirmInterventionRequestViewModel;

        public ConfirmInterventionRequestPopupPage(InterventionRequestViewModel interventionRequestViewModel)
        {
            InitializeComponent();

            // The basket and the selected preference type must already be set when the page is
            // built, since both are read here.
            confirmInterventionRequestViewModel = new ConfirmInterventionRequestViewModel(interventionRequestViewModel.BasketViewModel.SelectedInstruments.Count, interventionRequestViewModel.PreferencesInterventionViewModel.SelectedType.Name); 
            this.BindingContext = confirmInterventionRequestViewModel;
            _responseViewModel = interventionRequestViewModel.ResponseViewModel;
        }

        public async void OnClickedValidate(object sender, EventArgs e)
        {
            // The IsBusy check ignores repeated taps while a request is still running.
            if (!IsBusy)
            {
                IsBusy = true;
                try {
                    UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                    await _responseViewModel.CreateInterventionRequest();
                } catch (Exception exception){
                ExceptionHandler.SetUserMessage(exception,AppResources.INTERVENTION_REQUEST_FAILED);
                    ExceptionHandler.HandleException(exception);
                } finally {
                // This finally block runs on success and on failure, so the loader is hidden, the
                // busy flag is cleared and the popup is closed in both cases.
                UserDialogs.Instance.Loading().Hide();
                    IsBusy = false;
                    await PopupNavigation.RemovePageAsync(this, false);
                }
            }
        }

        public async void OnClickedCancel(object sender, EventArgs e)
        {
             // Cancel only closes the popup and creates no request.
             await PopupNavigation.RemovePageAsync(this, false);
        }
    }
}
