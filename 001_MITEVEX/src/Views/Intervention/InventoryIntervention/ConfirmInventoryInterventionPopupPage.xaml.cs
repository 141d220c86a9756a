/*
 * Shows a popup that confirms an instrument inventory through a view model built from the
 * instruments, a location and a user. Confirming shows a loading dialog, runs the view model's
 * confirmation, raises OnSuccess or OnError, then closes the popup; cancelling only closes it.
 */
using System;
using System.Collections.Generic;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.ViewModels;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;

namespace MITEVEX.Views.Intervention.InventoryIntervention
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmInventoryInterventionPopupPage : PopupPage
    {
        #region -- Public events --
        /// <summary>
        /// Subscribers learn the outcome only through these events; the popup closes itself either
        /// way.
        /// </summary>
        public delegate void PopupCloseHandler();
        public event PopupCloseHandler OnSuccess;
        public event PopupCloseHandler OnError;
        #endregion

        #region -- Public properties --
        public ConfirmInterventionInventoryViewModel ViewModel
        {
            // Returns null when BindingContext holds any other type.
            get { return BindingContext as ConfirmInterventionInventoryViewModel; }
            set { BindingContext = value; }
        }
        #endregion
        public ConfirmInventoryInterventionPopupPage(List<InstrumentsInventory> instruments,string complementaryLocalization, string user)
        {
            // The named parameters are matched by name to the view model's constructor parameters,
            // so they must keep those names; the view model is set before InitializeComponent so
            // XAML bindings find it.
            ViewModel = AppContainer.Container.Resolve<ConfirmInterventionInventoryViewModel>(new NamedParameter("instruments", instruments), new NamedParameter("inventoryLocation", complementaryLocalization), new NamedParameter("user", user));
            InitializeComponent();
        }
        #region -- Commands --
        public async void OnConfirmClicked(object sender, EventArgs e)
        {
            // A second tap while a confirmation is running is ignored rather than confirming
            // twice.
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_UPDATE);
                await ViewModel.ConfirmInventory();
                OnSuccess?.Invoke();
            }
            catch (Exception exception)
            {
                ExceptionHandler.SetUserMessage(exception, AppResources.UPDATE_INSTRUMENTS_FAILED);
                ExceptionHandler.HandleException(exception);
                OnError?.Invoke();
            }
            finally{
                // The dialog is hidden and the popup removed after OnSuccess or OnError has
                // already run.
                UserDialogs.Instance.Loading().Hide();
                IsBusy = false;
                await PopupNavigation.RemovePageAsync(this, false);
            }
         }

        public async void OnClickedCancel(object sender, EventArgs e)
        {   
            // Closes without raising either event.
            await PopupNavigation.RemovePageAsync(this, false);
        }

        #endregion
    }
}
