/*
 * Sets the current activity's status bar to the given color darkened by 0.1 luminosity, converted
 * to an Android color.
 */
using MITEVEX.Helpers.Interfaces;
using Xamarin.Forms;
using Android.App;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace MITEVEX.Droid.Helpers
{
    public class NavigationBarColor : INavigationBarColor
    {
        public void SetStatusBarColor(Color color)
        {
            ((Activity)Forms.Context).Window.SetStatusBarColor(color.AddLuminosity(-0.1).ToAndroid());
        }
    }
}
