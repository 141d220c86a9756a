/*
 * Summary page of an intervention request, bound to an InterventionRequestViewModel. Its bottom
 * bar's validate command opens a confirmation popup, and when that popup closes the page moves on
 * to the response page. Offline, validation is refused and the offline message shakes instead.
 * Tapping a list row loads that instrument, checks the user's access level and opens its card,
 * with a Locker stopping repeated taps until the page reappears or the lookup fails.
 */
namespace MITEVEX.Views.InterventionRequest {
    using System;
    using System.Threading.Tasks;
    using MITEVEX.Converters;
    using MITEVEX.Exceptions;
    using MITEVEX.Helpers;
    using MITEVEX.Models;
    using MITEVEX.Services;
    using MITEVEX.ViewModels;
    using MITEVEX.Views.Components;
    using MITEVEX.Views.Intervention;
    using MITEVEX.Views.Intervention.InventoryIntervention;
    using MITEVEX.Views.InstrumentInfo;
    using Autofac;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterventionRequest_Summary : ContentPage {

        /// <summary>
        /// Taken in OpenInstrumentPopup and released in OnAppearing or in its catch block; while
        /// doLock returns false, taps do nothing.
        /// </summary>
        private Locker locker;

        /// <summary>
        /// Typed view of BindingContext; the getter returns null if the context is not an
        /// InterventionRequestViewModel.
        /// </summary>
        public InterventionRequestViewModel ViewModel {
            get { return BindingContext as InterventionRequestViewModel; }
            set { BindingContext = value; }
        }

        public InterventionRequest_Summary(InterventionRequestViewModel interventionRequestViewModel) {
            InitializeComponent();
            locker = new Locker();
            ViewModel = interventionRequestViewModel;
            BottomNavbar.Children.Add(new BottomNavigationBar(4, 4, false, true,
                new Command(async () => {
                    await this.ValidateInterventionRequest();
                }),
                AppResources.INTERVENTION_REQUEST_NAVBAR_VALIDATE,
                AppResources.INTERVENTION_REQUEST_NAVBAR_EXPEDITION));
        }

        private async Task ValidateInterventionRequest() {
            try {
                if (!ViewModel.InternetIsAvailable) {
                    // Rotations to 3, -3, 3, -3 and 0 degrees at 50 ms each shake the message for
                    // about 250 ms and leave it level.
                    await this.MessageOfflineStack.RotateTo(3, 50);
                    await this.MessageOfflineStack.RotateTo(-3, 50);
                    await this.MessageOfflineStack.RotateTo(3, 50);
                    await this.MessageOfflineStack.RotateTo(-3, 50);
                    await this.MessageOfflineStack.RotateTo(0, 50);
                    return;
                }
                ConfirmInterventionRequestPopupPage page = new ConfirmInterventionRequestPopupPage(ViewModel);
                await Navigation.PushPopupAsync(page, false);
                // If Response is still null when the popup closes, the page stays put. With
                // Instruments set, the stack is cleared and the response page becomes the main
                // page; otherwise it is pushed, so the user can come back here.
                page.Disappearing += async (sender, e) => {
                    if (ViewModel.ResponseViewModel.Response != null) {
                        if (ViewModel.ResponseViewModel.Response.Instruments != null) {

                            await Navigation.PopToRootAsync();
                            PageService.ChangeMainPage(typeof(InterventionRequest_Response), ViewModel);
                        } else {
                            InterventionRequest_Response responsePage = new InterventionRequest_Response(ViewModel);
                            await Navigation.PushAsync(responsePage);
                        }
                    }
                }; 
                
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Returning from InstrumentCard lands here, which re-enables row taps.
            locker.unlock();
            AppSetup.SetTheme(AppColorService.Get("orangeThemeColor"), AppColorService.Get("orangeDarkColor"));
        }

        private async void OpenInstrumentPopup(object sender, ItemTappedEventArgs e) {
            try {
                if (locker.doLock()) {
                    CardItemWithTwoActions item = (CardItemWithTwoActions) e.Item;
                    ((ListView) sender).SelectedItem = null;
                    using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope()) {
                        IInstrumentService srvInstrument = scope.Resolve<IInstrumentService>();
                        // The row's TertiaryField is searched as a marking.
                        Instrument instrument = await srvInstrument.GetInstrumentByMarquage(item.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);
                        int instrumentAccessLevel = await srvInstrument.CanUserAccessInstrument(instrument, LoggedUser.user);
                        InstrumentCard page = new InstrumentCard(instrument, instrumentAccessLevel);
                        await Navigation.PushAsync(page);
                    }


                }
            } catch(Exception ex) {
                // No page was pushed, so OnAppearing will not unlock; this keeps taps from staying
                // blocked.
                locker.unlock();
                ExceptionHandler.HandleException(ex);
            }
            
        }
    }
}
