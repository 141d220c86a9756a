using Android.App;
using Android.OS;
using MITEVEX.Constants;
using Scandit.BarcodePicker.Unified;
using Xamarin.Forms;

namespace MITEVEX.Droid
{
    /// <summary>
    /// Camera scan, started by AndroidScanner. The barcode picker needs a valid Scandit licence:
    /// without one the user is told and the scanner closes
    /// </summary>
    public class ScanActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!ScanditLicense.IsValid(EnvironmentConstants.SCANDIT_LICENSE_KEY))
            {
                App.UserMessages.ShowErrorMessage("Licence Scandit refusée : le scan par caméra est indisponible.");
                _closeScanner();
            }
        }

        private void _closeScanner()
        {
            App.IsScanning = false;
            MessagingCenter.Send(this, "CloseScanner");
            Finish();
        }
    }
}
