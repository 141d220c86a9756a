/*
 * Shows the dialog layout in a dialog without a title bar, attached to the given activity.
 */
using Android.App;
using MITEVEX.Droid;

namespace MITEVEX.Droid.Custom
{
    public class ScanDialog : Dialog
    {
        public ScanDialog(Activity activity) : base(activity)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features have to be requested before SetContentView, or Android throws.
            RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.dialog);
        }
    }
}
