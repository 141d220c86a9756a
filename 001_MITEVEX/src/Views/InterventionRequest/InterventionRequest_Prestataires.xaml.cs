/*
 * A modal page where the user picks one provider from either the internal or the external list of
 * a shared PreferencesInterventionViewModel, and the choice is written back to that view model
 * only when validated. The constructor chooses the page title and the list from
 * ProvidersTypeSelected. Each appearance builds a selectable tree bound to a local view model and
 * preselects the provider already chosen. Any disappearance releases the shared view model's
 * locker.
 */
using System;
using MITEVEX.Custom;
using MITEVEX.Exceptions;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Settings;
using MITEVEX.Views.Components;
using MITEVEX.Views.Settings.PreferencesIntervention;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InterventionRequest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterventionRequest_Prestataires : ContentPage
    {
        /// <summary>
        /// Holds only the list shown and the current selection, so nothing reaches the shared view
        /// model until validation.
        /// </summary>
        private readonly InterventionRequestViewModel_Prestataires _requestViewModel;
        private PreferencesInterventionViewModel _preferencesInterventionViewModel;

        public InterventionRequest_Prestataires(PreferencesInterventionViewModel preferencesInterventionViewModel)
        {
            InitializeComponent();
            _preferencesInterventionViewModel = preferencesInterventionViewModel;
            _requestViewModel = new InterventionRequestViewModel_Prestataires();
            
            Title = _preferencesInterventionViewModel.ProvidersTypeSelected.IsInternal() ? AppResources.INTERVENTION_REQUEST_INTERNAL_PROVIDERS : AppResources.INTERVENTION_REQUEST_EXTERNAL_PROVIDERS;
            // Uses the same test as the title, so a page titled internal always lists internal
            // providers.
            if (_preferencesInterventionViewModel.ProvidersTypeSelected.IsInternal())
            {
                _requestViewModel.Providers = _preferencesInterventionViewModel.InternalProviders;
            }
            else
            {
                _requestViewModel.Providers = _preferencesInterventionViewModel.ExternalProviders;
            }
            ValidButton.TextColor = AppColorService.Get("orangeThemeColor");
        }

        private async void HandleValidateButton(object sender, EventArgs e)
        {
            // Copies the selection back; popping the modal then fires OnDisappearing, which
            // releases the shared locker.
            _preferencesInterventionViewModel.Provider = _requestViewModel.ProviderSelected;
            await Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _createTreeView();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Releases the shared locker on every dismissal, validated or not.
            _preferencesInterventionViewModel.locker.unlock();
        }

        private void _createTreeView()
        {
            // The tree reads its items by the name "Providers" from its binding context, which is
            // set to _requestViewModel just below.
            SelectableTreeView selectableTreeView = SelectableTreeView.CreateView("Providers", true);
            selectableTreeViewStackLayout.Children.Add(selectableTreeView);
            selectableTreeView.BindingContext = _requestViewModel;

            // Preselects the provider chosen earlier so reopening the page shows it; skipped when
            // none has been chosen yet.
            if (_preferencesInterventionViewModel.Provider != null)
            {
                selectableTreeView.SetSelectedItem(_preferencesInterventionViewModel.Provider);
            }
        }
    }
}
