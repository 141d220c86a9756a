using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanKeyBoardPopUp : PopupPage
    {
        /// <summary>
        /// Raised after the popup has closed by the validate button, with the typed marquages in
        /// the order they were added.
        /// </summary>
        public event Func<List<string>, Task> OnClosePopup;

        public ScanKeyboardViewModel ViewModel
        {
            get { return BindingContext as ScanKeyboardViewModel; }
            set { BindingContext = value; }
        }

        public ScanKeyBoardPopUp()
        {
            ViewModel = new ScanKeyboardViewModel();
            InitializeComponent();
            ViewModel.EntryMarquage = MarquageEntry;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MarquageEntry.Focus();
        }

        /// <summary>
        /// A marquage still in the entry is added first. With nothing typed the popup stays open
        /// and says so.
        /// </summary>
        private async void Validate_Clicked(object sender, EventArgs e)
        {
            ViewModel.AddTypedMarquageHandler(false);
            if (ViewModel.Marquages.Count == 0)
            {
                ViewModel.ErrorMessage = AppResources.SCANNED_BARCODE_FAILURE_EMPTY;
                ViewModel.ShowErrorMessage = true;
                return;
            }
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await PopupNavigation.RemovePageAsync(this, false);
            if (OnClosePopup != null)
            {
                await OnClosePopup(ViewModel.Marquages.ToList());
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.RemovePageAsync(this, false);
        }
    }
}
