/*
 * Checks the required-field rules of the intervention-request view model by calling them directly
 * rather than tapping. After login, the view model is resolved from the app's container and filled
 * from the server's lists as the Prestation page fills it. CheckRequiredPrestationFields is then
 * called on a complete form, then with the type and then the provider emptied. The work runs on
 * the app's main thread, and its results or any exception reach the test thread through a
 * TaskCompletionSource.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Settings;
using Xamarin.Forms;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The required-field checks of the intervention-request form, on a form filled from the
    /// server's lists the way the Prestation page fills it.
    /// </summary>
    public class PreferencesInterventionFormTests
    {
        [Fact]
        public void RequiredFieldChecksRefuseAnEmptyTypeOrProviderAndAcceptACompleteForm()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();

                var done = new TaskCompletionSource<string[]>();
                // The view model is built and used on the main thread; the test thread only waits
                // on done.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var form = AppContainer.Container.Resolve<PreferencesInterventionViewModel>(
                            new NamedParameter("navigation", Application.Current.MainPage.Navigation));
                        // The order is needed: SelectedSender, read on the next line, is used only
                        // after InitializeFormData.
                        await form.InitializeTypesList();
                        await form.InitializeFormData();
                        await form.UpdateSenderAttributes(form.SelectedSender.LastName, form.SelectedSender.FirstName);

                        form.SelectedType = form.TypesList.First();
                        form.ServiceLocationSelected = form.ServiceLocalisations.First();
                        form.ProvidersTypeSelected = form.ProvidersTypes.First(t => !t.IsInternal());
                        form.Provider = form.ExternalProviders.First();
                        await form.SetProviderDetails();
                        form.PreferencesInterventionRequest.SupplierEmail = "contact@acme.fr";
                        form.SelectedCarrierMode = form.CarrierModes.First(m => m.Id != "other");

                        // Slots 0 and 3 hold the outcomes for complete forms, 1 and 2 the refusal
                        // messages.
                        var results = new string[4];
                        results[0] = form.CheckRequiredPrestationFields() ? "accepted" : "refused";
                        // A domain ending in a label of four letters or more is valid too.
                        form.PreferencesInterventionRequest.SupplierEmail = "contact@labo.acme.info";
                        results[3] = form.CheckRequiredPrestationFields() ? "accepted" : "refused";

                        var type = form.SelectedType;
                        form.SelectedType = null;
                        // An empty required field throws CustomException instead of returning
                        // false. Its FormattedMessage names the field, here Type d'intervention.
                        results[1] = Assert.Throws<CustomException>(() => form.CheckRequiredPrestationFields()).FormattedMessage;
                        // The type is put back so that the next check fails on the provider alone.
                        form.SelectedType = type;

                        form.Provider = null;
                        results[2] = Assert.Throws<CustomException>(() => form.CheckRequiredPrestationFields()).FormattedMessage;
                        done.SetResult(results);
                    }
                    catch (Exception e)
                    {
                        // Assertion failures inside the block land here as well, and fail the test
                        // when done.Task is read.
                        done.SetException(e);
                    }
                });
                host.WaitIdle();

                // The 60 s wait covers awaits that finish after WaitIdle returns.
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "the form was not checked");
                Assert.Equal("accepted", done.Task.Result[0]);
                Assert.Equal("accepted", done.Task.Result[3]);
                Assert.Equal(string.Format(AppResources.FORM_INPUT_ERROR_EMPTY, "Type d'intervention"), done.Task.Result[1]);
                Assert.Equal(string.Format(AppResources.FORM_INPUT_ERROR_EMPTY, "Prestataire"), done.Task.Result[2]);
                Assert.Empty(host.Crashes);
            }
        }
    }
}
