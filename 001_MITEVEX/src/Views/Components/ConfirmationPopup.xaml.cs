using System;
using System.Threading.Tasks;
using MITEVEX.ViewModels;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPopup : PopupPage
    {
        /// <summary>
        /// Raised after the popup has closed, by the validate or the cancel button.
        /// </summary>
        public event Action OnValidate;
        public event Action OnCancel;

        public ConfirmationPopupViewModel ViewModel
        {
            get { return BindingContext as ConfirmationPopupViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// An empty label is replaced by the common "validate" or "cancel" text.
        /// </summary>
        public ConfirmationPopup(string title, string message, string validateLabel = "", string cancelLabel = "")
        {
            ViewModel = AppContainer.Container.Resolve<ConfirmationPopupViewModel>();
            ViewModel.Title = title;
            ViewModel.Message = message;
            ViewModel.ValidateLabel = string.IsNullOrEmpty(validateLabel) ? AppResources.VALIDATE : validateLabel;
            ViewModel.CancelLabel = string.IsNullOrEmpty(cancelLabel) ? AppResources.CANCEL : cancelLabel;
            InitializeComponent();
        }

        private async void Validate_Clicked(object sender, EventArgs e)
        {
            await _closeThen(OnValidate);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await _closeThen(OnCancel);
        }

        private async Task _closeThen(Action handler)
        {
            // A second tap while the popup closes is ignored, so the handlers run once.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await PopupNavigation.RemovePageAsync(this, false);
            handler?.Invoke();
        }
    }
}
