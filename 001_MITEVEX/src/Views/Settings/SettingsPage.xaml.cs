/*
 * Shows the settings screen, whose list is filled by a SettingsViewModel taken from the app
 * container each time the page appears. Tapping the preferences-intervention entry opens its
 * sub-page, but only when the device is online and the Locker lets it through. On every path that
 * does not navigate, the Locker is released again.
 */
using System;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.Views.Settings.PreferencesIntervention;
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.Views.Settings
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Guards the intervention navigation. OnAppearing releases it, and it is also released on
        /// the offline path and in the catch block.
        /// </summary>
        public Locker locker;

        public SettingsViewModel ViewModel
        {
            get
            {
                return this.BindingContext as SettingsViewModel;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        public SettingsPage()
        {
            InitializeComponent();
            AppSetup.SetTheme(AppColorService.Get("blueThemeColor"), AppColorService.Get("blueDarkColor"));
            locker = new Locker();

            ViewModel = AppContainer.Container.Resolve<SettingsViewModel>();
        }
        protected override void OnAppearing()
        {
            // The list is rebuilt on every appearance, including the return from the pushed
            // sub-page.
            ViewModel.InitializeSettingsList();
            locker.unlock();
        }

        async void SettingsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = (PreferencesItem)e.Item;
                ((ListView)sender).SelectedItem = null;

                // Because of short-circuit evaluation, doLock() is only called for the
                // intervention item, so tapping other rows never touches the locker.
                if (item.Title == AppResources.PREFERENCES_INTERVENTION_TITLE && locker.doLock())
                {
                if (ConnectivityChecker.Instance.IsConnected())
                    {
                        await Navigation.PushAsync(new PreferencesInterventionTypePage());
                    }
                    else
                    {
                        App.UserMessages.ShowErrorMessage(AppResources.CONNECT_TO_NETWORK);
                        // Releasing here lets the user tap again once connectivity returns,
                        // because OnAppearing will not run while the page stays visible.
                        locker.unlock();
                    }
                }
            } 
            catch (Exception exception)
            {
                // A failed cast or a failed push must not leave the locker held, or the entry
                // would stay untappable until the page reappears.
                locker.unlock();
                ExceptionHandler.HandleException(exception);
            }
        } 
    }
}
