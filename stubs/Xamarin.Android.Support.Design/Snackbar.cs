// Stand-in for Xamarin.Android.Support.Design (Snackbar): only the members this app calls. Show hands the
// text to the screen (the host's Shown handler, else the console), then the bar is dismissed, so the next
// one can be shown.
using System;

namespace Android.Support.Design.Widget
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        Callback _callback;
        bool _shown;

        Snackbar(string text)
        {
            Text = text;
        }

        /// <summary>Raised for each bar shown.</summary>
        public static event Action<Snackbar> Shown;

        public string Text { get; }
        public Views.View View { get; } = new Views.View();
        public int Duration { get; private set; }

        public static Snackbar Make(Views.View view, string text, int duration)
        {
            var snackbar = new Snackbar(text);
            snackbar.Duration = duration;
            return snackbar;
        }

        public Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        public Snackbar SetCallback(Callback callback)
        {
            _callback = callback;
            return this;
        }

        public void Show()
        {
            _shown = true;
            if (Shown != null)
            {
                Shown(this);
            }
            else
            {
                Console.WriteLine(Text);
            }
            Dismiss();
        }

        public void Dismiss()
        {
            if (_shown)
            {
                _shown = false;
                _callback?.OnDismissed(this, Callback.DismissEventManual);
            }
        }

        public class Callback : Java.Lang.Object
        {
            public const int DismissEventManual = 3;

            public virtual void OnDismissed(Snackbar transientBottomBar, int e)
            {
            }
        }
    }
}
