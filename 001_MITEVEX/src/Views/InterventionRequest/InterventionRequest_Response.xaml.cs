using MITEVEX.Converters;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.InterventionRequest;
using MITEVEX.Views.MyInstruments;
using Plugin.Iconize;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InterventionRequest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterventionRequest_Response : ContentPage
    {
        public ResponseViewModel ViewModel
        {
            // Null when the binding context is any other type.
            get { return BindingContext as ResponseViewModel; }
            set { BindingContext = value; }
        }

        public InterventionRequest_Response(InterventionRequestViewModel interventionRequestViewModel)
        {
            // The binding context is set before InitializeComponent so the XAML bindings resolve
            // against the response view model as the page is built.
            ViewModel = interventionRequestViewModel.ResponseViewModel;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Set the app colors
            AppSetup.SetTheme(AppColorService.Get("orangeThemeColor"), AppColorService.Get("orangeDarkColor"));

            // Check if we display the PDF icon
            ViewModel.DisplayPdfIcon = !ViewModel.Response.ErrorExists && ViewModel.Response.PdfDocument != null;
            // The toolbar item is set directly from the computed value. The PDF is offered only
            // for a reply without an error that carries a document.
            PDFIcon.IsVisible = ViewModel.DisplayPdfIcon;

            // Check if network response exists
            // must be online to display response view
            if (!ViewModel.Response.Offline)
            {
                // A list of instruments means the server read the request. Either section is
                // hidden when its list is empty, and nothing shows when both are empty.
                if (ViewModel.Response.Instruments != null)
                {
                    // SUCCESSFUL STACK LAYOUT (INSTRUMENTS CAN BE VALID)
                    ValidResponseLayout.IsVisible = ViewModel.SuccessInstrumentCards.Count > 0;

                    // FAILED STACK LAYOUT (INSTRUMENTS CAN BE INVALID)
                    FailResponseLayout.IsVisible = ViewModel.FailInstrumentCards.Count > 0;

                    // Awaited only after both layouts are made visible, so the lists show before
                    // the status update finishes.
                    await ViewModel.UpdateSuccessfulInstrumentsStatus();
                }
                // API return http response code 200 but with an error message
                else if (ViewModel.Response.Message != null)
                {
                    InvalidResponseLayout.IsVisible = true;
                }
                // we should never fall into this case, but here it is
                else
                {
                    // Shows the raw reply text under the read-error label.
                    UnableToReadLayout.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Download a the transmission request pdf
        /// do not delete it !
        /// </summary>
        private void DisplayPDF(object sender, EventArgs e)
        {
            if (ViewModel.Response != null && ViewModel.Response.PdfDocument != null)
            {
                // The file is created on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    FileService fileService = new FileService();
                    await fileService.CreateInterventionRequestPdfFile(ViewModel.Response.PdfDocument);
                });
            }
        }

        /// <summary>
        /// Go back to the INSTRUMENTS page of the INTERVENTION_REQUEST form
        /// </summary>
        private async void GoToDemandeIntervention_Instruments_Page(object sender, EventArgs e)
        {
            // The stack is popped to the root before the main page is swapped, so this page does
            // not stay behind it.
            await Navigation.PopToRootAsync();
            PageService.ChangeMainPage(typeof(InterventionRequest_Basket));
        }

        /// <summary>
        /// Go back to the inventory page
        /// </summary>
        private async void GoToInventoryPage(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
            PageService.ChangeMainPage(typeof(MyInstrumentsPage));
        }
    }
}
