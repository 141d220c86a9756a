/*
 * Opens a popup whose view model, resolved from the application container, gets the image address
 * before the XAML loads; the close button removes it again.
 */
using System;
using MITEVEX.ViewModels.Popups;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePopup : PopupPage
    {
        public ImagePopupViewModel ViewModel
        {
            get { return BindingContext as ImagePopupViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// Shows the image at imageUrl, or the default instrument picture when it cannot be loaded.
        /// </summary>
        public ImagePopup(string imageUrl)
        {
            // The binding context and ImageUrl are set before InitializeComponent, so the compiled
            // bindings find the value already in place.
            ViewModel = AppContainer.Container.Resolve<ImagePopupViewModel>();
            ViewModel.ImageUrl = imageUrl;
            InitializeComponent();
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Passing false closes the popup without an animation.
            await PopupNavigation.RemovePageAsync(this, false);
        }
    }
}
