using System;
using MITEVEX.ViewModels;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModificationDataPopup : PopupPage
    {
        /// <summary>
        /// Raised after the popup has closed with the typed user and location; an empty value
        /// means "leave unchanged" to the instrument update.
        /// </summary>
        public event Action<string, string> OnValidate;

        public ModificationDataViewModel ViewModel
        {
            get { return BindingContext as ModificationDataViewModel; }
            set { BindingContext = value; }
        }

        public ModificationDataPopup() : this("", "")
        {
        }

        /// <summary>
        /// The entries start with the current user and location.
        /// </summary>
        public ModificationDataPopup(string user, string localisation)
        {
            ViewModel = AppContainer.Container.Resolve<ModificationDataViewModel>();
            ViewModel.UserValue = user ?? "";
            ViewModel.LocalisationValue = localisation ?? "";
            InitializeComponent();
        }

        private async void Validate_Clicked(object sender, EventArgs e)
        {
            // A second tap while the popup closes is ignored, so the update is sent once.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await PopupNavigation.RemovePageAsync(this, false);
            OnValidate?.Invoke(ViewModel.UserValue ?? "", ViewModel.LocalisationValue ?? "");
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.RemovePageAsync(this, false);
        }
    }
}
