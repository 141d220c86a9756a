/*
 * Turns the Java snackbar dismissal callback into a C# event, raised after the base handling with
 * the snackbar and its dismissal code.
 */
using Android.Support.Design.Widget;

namespace MITEVEX.Droid.Helpers
{
    public delegate void OnDismissed(Snackbar snackbar, int evt);

    public class SnackbarCallback : Snackbar.Callback
    {
        public override void OnDismissed(Snackbar snackbar, int evt)
        {
            base.OnDismissed(snackbar, evt);

            OnDismissedCallback?.Invoke(snackbar, evt);
        }

        public event OnDismissed OnDismissedCallback;
    }
}
