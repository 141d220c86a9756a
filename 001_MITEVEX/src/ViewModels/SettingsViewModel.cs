/*
 * Builds the fixed entries of the settings screen: an intervention preferences item, then a
 * version item whose subtitle is the app version text.
 */
using System.Collections.ObjectModel;
using MITEVEX.ViewModels;
using MITEVEX.Models.Settings;
using Xamarin.Forms;
using MITEVEX.ViewModels.Components;

namespace MITEVEX.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        ObservableCollection<PreferencesItem> _settingsList = new ObservableCollection<PreferencesItem>();

        public ObservableCollection<PreferencesItem> SettingsList
        {
            get => _settingsList;
            set => SetValue(ref _settingsList, value);
        }

        public SettingsViewModel()
        {

        }

        public void InitializeSettingsList()
        {
            // Clearing first keeps repeated calls from duplicating the two entries.
            SettingsList.Clear();

            PreferencesItem intervention = new PreferencesItem(AppResources.PREFERENCES_INTERVENTION_TITLE,AppResources.PREFERENCES_INTERVENTION_SUBTITLE, "md-build");
            PreferencesItem version = new PreferencesItem(AppResources.PREFERENCES_VERSION_TITLE, AppResources.APP_VERSION, "md-info");

            SettingsList.Add(intervention);
            SettingsList.Add(version);
        }
    }
}
