/*
 * Hides the soft keyboard for the current Forms activity, using the window token of the focused
 * view. When nothing has focus a null token is passed, and when the context is not an activity
 * nothing happens.
 */
using MITEVEX.Helpers.Interfaces;
using Android.App;
using Android.Views.InputMethods;
using Android.OS;
using Xamarin.Forms;

namespace MITEVEX.Droid.Helpers
{
    public class AndroidKeyboardDismissalService : IKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            var inputMethodManager = Forms.Context.GetSystemService("input_method") as InputMethodManager;
            if (inputMethodManager != null && Forms.Context is Activity)
            {
                var activity = Forms.Context as Activity;
                IBinder token = activity.CurrentFocus == null ? null : activity.CurrentFocus.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
            }
        }
    }
}
