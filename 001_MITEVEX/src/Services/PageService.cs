/*
 * Handles navigation: it swaps the detail page of the app's MainPage, builds the inventory
 * confirmation popup and pushes the synchronization popup. When online, the synchronization popup
 * is pushed only from the VersionChecker.Check callback. Offline, it is pushed directly.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.ViewModels;
using MITEVEX.Views.Intervention.InventoryIntervention;
using MITEVEX.Views.Main;
using MITEVEX.Views.Synchronizations;
using Autofac;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.Services
{
    public class PageService : IPageService
    {
        private IConnectivityChecker _connectivityChecker;
        public PageService(IConnectivityChecker connectivityChecker)
        {
            _connectivityChecker = connectivityChecker;
        }

        /// <summary>
        /// Creates the page type by reflection and passes the view model to its constructor when
        /// one is given. The page is then wrapped in an IconNavigationPage as the MainPage detail.
        /// Any exception, such as a failed cast or a missing constructor, goes to ExceptionHandler
        /// instead of reaching the caller.
        /// </summary>
        public static void ChangeMainPage(Type page, BaseViewModel viewModel = null)
        {
            try
            {
                Page instance = viewModel == null ? (Page)Activator.CreateInstance(page) : (Page)Activator.CreateInstance(page, viewModel);
                ((MainPage)Application.Current.MainPage).Detail = new IconNavigationPage(instance);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            
        }

        public ConfirmInventoryInterventionPopupPage CreateConfirmInventoryPopup(List<InstrumentsInventory> inventoryItems, string localisation, string user, Func<Task> onValidate)
        {
            var inventoryIntervention = new ConfirmInventoryInterventionPopupPage(inventoryItems, localisation, user);

            // onValidate runs each time the popup raises OnSuccess, not when the popup is created.
            inventoryIntervention.OnSuccess += async delegate
            {
                await onValidate.Invoke();
            };

            return inventoryIntervention;
        }

        /// <summary>
        /// Being async void, this method returns to the caller before the popup is pushed, and
        /// callers cannot await it.
        /// </summary>
        public async void StartSynchronizationPage(SynchronizationStep configStep, bool redirectToMainPage = false, bool force = false)
        {
            if (_connectivityChecker.IsConnected())
            {
                // on vérifie la compatibilité entre la version de l'apk et la version demandée par le serveur
                await VersionChecker.Check(async () =>
                {
                    await _pushSynchronizationPage(configStep, redirectToMainPage, force); // on reçoit une callback pour continuer l'exécution
                });
            }
            else
            {
                await _pushSynchronizationPage(configStep, redirectToMainPage, force);
            }
        }

        private async Task _pushSynchronizationPage(SynchronizationStep configStep, bool redirectToMainPage = false, bool force = false)
        {
            var synchronizationPage = new SynchronizationPopupPage(LoggedUser.user, configStep, redirectToMainPage, force);
            // The popup is pushed over the current main page with animation turned off.
            await Application.Current.MainPage.Navigation.PushPopupAsync(synchronizationPage, false);
        }
    }
}
