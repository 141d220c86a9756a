/*
 * Sets up the app at startup in a fixed order. Forms is initialised first, then the Android
 * implementations go into App's static slots and the DependencyService, and only then is App
 * created, so they are already in place when its constructor runs.
 */
using Android.App;
using Android.OS;
using MITEVEX.Droid.Helpers;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MITEVEX.Droid
{
    /// <summary>
    /// The app's start: the platform pieces the shared code expects, then the Forms application
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);

            App.UserMessages = new AndroidUserMessages();
            App.BluetoothBarcodeScanner = new AndroidBluetoothBarcodeScanner();
            App.scanner = new AndroidScanner();
            App.FileHelper = new FileHelper();
            // Density is the number of pixels per density-independent unit, for example 2.0 on a
            // 320-dpi screen (320 / 160).
            App.DisplayScaleFactor = Resources.DisplayMetrics.Density;

            // The instance stored in App.UserMessages is registered itself, so DependencyService
            // hands back that same object. Each line below registers a type instead.
            DependencyService.RegisterSingleton(App.UserMessages);
            DependencyService.Register<IKeyboardDismissalService, AndroidKeyboardDismissalService>();
            DependencyService.Register<IHashService, HashService>();
            DependencyService.Register<IHttpWebRequest, AndroidHttpWebRequest>();
            DependencyService.Register<INavigationBarColor, NavigationBarColor>();

            LoadApplication(new App());
        }
    }
}
