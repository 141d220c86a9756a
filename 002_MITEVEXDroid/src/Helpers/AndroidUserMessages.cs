/*
 * Shows info and error messages one at a time as snackbars over the current activity. Each new
 * snackbar gets a dismissal callback and joins a queue, and the busy flag marks that one is on
 * screen. Each dismissal clears the flag and shows the next queued snackbar. For example, three
 * messages in a row show the first one at once and each of the others after the one before it is
 * dismissed.
 */
using MITEVEX.Services;
using Android.Graphics;
using Android.Support.Design.Widget;
using System.Collections.Generic;
using Xamarin.Forms.Platform.Android;

namespace MITEVEX.Droid.Helpers
{
    public class AndroidUserMessages : IUserMessages
    {
        private Queue<Snackbar> snackbarQueue;
        private bool busy;

        public AndroidUserMessages()
        {
            snackbarQueue = new Queue<Snackbar>();
            busy = false;
        }

        private void EnqueueSnackbar(Snackbar snackbar)
        {
            SnackbarCallback callback = new SnackbarCallback();

            callback.OnDismissedCallback += (sender, evt) =>
            {
                busy = false;
                DequeueSnackbar();
            };

            snackbar.SetCallback(callback);

            // DequeueSnackbar takes this same lock again; C# locks are reentrant, so this does not
            // block.
            lock (snackbarQueue)
            {
                snackbarQueue.Enqueue(snackbar);

                if (!busy)
                {
                    DequeueSnackbar();
                }
            }
        }

        private void DequeueSnackbar()
        {
            lock (snackbarQueue)
            {
                Snackbar snackbar;
                if (snackbarQueue.TryDequeue(out snackbar))
                {
                    busy = true;
                    snackbar.Show();
                }
            }
        }

        public void ShowErrorMessage(string message)
        {
            _createSnackbar(message, Color.Red);
        }

        public void ShowInfoMessage(string message)
        {
            _createSnackbar(message, Color.Gray);
        }

        private void _createSnackbar(string message, Color backgroundColor)
        {
            global::Android.Views.View rootView = (Xamarin.Forms.Forms.Context as global::Android.App.Activity).Window.DecorView.RootView;
            Snackbar snackbar = Snackbar.Make(rootView, message, Snackbar.LengthLong);

            global::Android.Views.View view = snackbar.View;
            view.SetBackgroundColor(backgroundColor);
            // Replaces LengthLong with 5000 ms. Tapping the snackbar dismisses it early, which
            // also moves the queue on.
            snackbar.SetDuration(5000);
            view.Click += delegate { snackbar.Dismiss(); };

            EnqueueSnackbar(snackbar);
        }
    }
}
