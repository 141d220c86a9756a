/*
 * Bridges the camera ScanActivity to the shared scanner base class. StartScanActivity launches the
 * activity. Three MessagingCenter subscriptions made in the constructor forward the activity's
 * scanned barcode, chosen instrument and close messages to the matching Call methods. They react
 * only to messages sent by a ScanActivity with exactly these message names and argument types.
 */
using Xamarin.Forms;
using MITEVEX.Events;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MITEVEX.Droid.Helpers
{
    public class AndroidScanner : IScanner
    {
        public AndroidScanner()
        {
            // Subscribe to messageCenter sends by ScanActivity when a barcode is scanned
            MessagingCenter.Subscribe<ScanActivity, CameraScannedData>(
                this,
                "ScannedBarcode",
                (sender, args) => { CallOnDidScan(args); }, null);

            MessagingCenter.Subscribe<ScanActivity, Instrument>(
                this,
                "InstrumentChoosen",
                (sender, args) => { CallOnInstrumentSelected(args); }, null);

            MessagingCenter.Subscribe<ScanActivity>(
               this,
               "CloseScanner",
               (sender) => { CallOnCloseScanner(); }, null);
        }

        public override void StartScanActivity()
        {
            Intent startupIntent = new Intent(Forms.Context, typeof(ScanActivity));
            Forms.Context.StartActivity(startupIntent);
        }

    }
}
