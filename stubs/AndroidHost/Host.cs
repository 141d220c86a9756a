// Stand-in for the phone: the main loop, the system that starts activities, and the user's hands and eyes.
// The console program and the tests drive the app through this class, one command at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Host : IDisposable
    {
        /// <summary>How long the loop must have nothing to do before the screen is read.</summary>
        const int QuietMilliseconds = 300;
        /// <summary>The longest wait for open work (a request, an animation) after a command.</summary>
        const int MaxWaitMilliseconds = 30000;

        readonly Func<Activity> _createMainActivity;
        readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();
        readonly List<Exception> _crashes = new List<Exception>();
        readonly Dictionary<string, string> _environment = new Dictionary<string, string>();
        readonly CultureInfo _culture = CultureInfo.DefaultThreadCurrentCulture;
        readonly CultureInfo _uiCulture = CultureInfo.DefaultThreadCurrentUICulture;
        Thread _thread;
        IDisposable _server;
        Activity _activity;
        Screen _screen;

        public Host(Func<Activity> createMainActivity)
        {
            _createMainActivity = createMainActivity;
        }

        /// <summary>Exceptions no one caught on the main loop (on a phone, the app would stop).</summary>
        public IReadOnlyList<Exception> Crashes
        {
            get { lock (_crashes) return _crashes.ToList(); }
        }

        /// <summary>The open alert or confirmation (DisplayAlert), if any.</summary>
        internal AlertArguments Alert { get; private set; }

        /// <summary>The open choice list (DisplayActionSheet), if any.</summary>
        internal ActionSheetArguments ActionSheet { get; private set; }

        /// <summary>The open date dialog of a DatePicker asked for the focus, if any.</summary>
        internal DatePicker DateDialog { get; private set; }

        internal FormsAppCompatActivity Activity
        {
            get { return _activity as FormsAppCompatActivity; }
        }

        /// <summary>
        /// Starts the replacement server in this process when MITEVEX_SERVER_URL is unset (and points
        /// the app at it), starts the main loop, creates the main activity and returns the first screen.
        /// The app's data folder is MITEVEX_DATA_DIR, else MITEVEX in the user's local app data.
        /// </summary>
        public string Start()
        {
            if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("MITEVEX_SERVER_URL")))
            {
                _server = MITEVEX.Server.ServerHost.Start().GetAwaiter().GetResult();
                SetEnvironment("MITEVEX_SERVER_URL", MITEVEX.Server.ServerHost.DefaultUrl);
            }
            // On a phone the app's home is its own folder: MyDocuments (SaveFile) is a folder in it.
            string data = Context.DataFolder();
            SetEnvironment("MITEVEX_DATA_DIR", data);
            SetEnvironment("HOME", data);
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Documents"));
            // A French phone.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("fr-FR");
            Snackbar.Shown += OnSnackbar;
            Toast.Shown += OnToast;
            Context.ActivityStarted += OnActivityStarted;

            using (var ready = new ManualResetEventSlim())
            {
                _thread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    Looper.MainLooper.UncaughtException += Crash;
                    ready.Set();
                    Looper.Loop();
                }) { Name = "main", IsBackground = true };
                _thread.Start();
                ready.Wait();
            }
            Run(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alert = args);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => ActionSheet = args);
                _activity = _createMainActivity();
                _activity.PerformCreate(null);
            });
            return Show();
        }

        /// <summary>Ends the app and the server, and gives back the environment as it was.</summary>
        public void Dispose()
        {
            Snackbar.Shown -= OnSnackbar;
            Toast.Shown -= OnToast;
            Context.ActivityStarted -= OnActivityStarted;
            if (_thread != null)
            {
                // The app's process ends with the phone: its popups, its loading indicator and every
                // message subscription go with it.
                Run(() =>
                {
                    while (PopupNavigation.PopupStack.Count > 0)
                    {
                        PopupNavigation.PopAsync(false);
                    }
                    Acr.UserDialogs.UserDialogs.Instance.Loading().Hide();
                    // Its link to the Bluetooth reader closes with it, and the thread listening to it ends.
                    if (MITEVEX.App.IsQuickscanConnected)
                    {
                        MITEVEX.App.BluetoothBarcodeScanner.Disconnect();
                        MITEVEX.App.IsQuickscanConnected = false;
                    }
                    typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                });
                Looper.MainLooper.Quit();
                _thread.Join(5000);
            }
            _server?.Dispose();
            CultureInfo.DefaultThreadCurrentCulture = _culture;
            CultureInfo.DefaultThreadCurrentUICulture = _uiCulture;
            foreach (var variable in _environment)
            {
                System.Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }
        }

        void SetEnvironment(string name, string value)
        {
            _environment[name] = System.Environment.GetEnvironmentVariable(name);
            System.Environment.SetEnvironmentVariable(name, value);
        }

        void OnSnackbar(Snackbar snackbar)
        {
            _messages.Enqueue(snackbar.Text);
        }

        void OnToast(Toast toast)
        {
            _messages.Enqueue(toast.Text);
        }

        /// <summary>The screen as the user sees it now, elements numbered.</summary>
        public string Screen()
        {
            return Run(() =>
            {
                _screen = new Screen(this);
                return _screen.Text;
            });
        }

        /// <summary>Runs one command line (tap N|text, type N text, pick N item, back, yes, no, scan CODE, sleep, resume) and returns the screen after it.</summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
            string rest = words.Length > 1 ? words[1] : string.Empty;
            switch (command)
            {
                case "tap":
                    return Tap(rest);
                case "type":
                    return Type(Number(rest, out string text), text);
                case "pick":
                    return Pick(Number(rest, out string item), item);
                case "back":
                    return Back();
                case "yes":
                    return Answer(true);
                case "no":
                    return Answer(false);
                case "scan":
                    return Scan(rest);
                case "sleep":
                    return Sleep();
                case "resume":
                    return Resume();
                default:
                    return "Commandes : tap N|texte, type N texte, pick N élément, back, yes, no, scan CODE, sleep, resume, quit";
            }
        }

        /// <summary>Taps the element numbered N on the last screen shown, or the first one whose text matches.</summary>
        public string Tap(string target)
        {
            return Act(() => ScreenShown().Find(target).Tap());
        }

        /// <summary>Types the text into the field numbered N (it takes the focus).</summary>
        public string Type(int number, string text)
        {
            return Act(() => ScreenShown().Find(number.ToString()).Type(text));
        }

        /// <summary>Chooses the item in the list (Picker) or the date (DatePicker) numbered N.</summary>
        public string Pick(int number, string item)
        {
            return Act(() => ScreenShown().Find(number.ToString()).Pick(item));
        }

        /// <summary>The phone's back button.</summary>
        public string Back()
        {
            return Act(() =>
            {
                if (Alert != null || ActionSheet != null)
                {
                    Answer(null);
                }
                else if (DateDialog != null)
                {
                    CloseDateDialog();
                }
                else if (!PopupNavigation.SendBackButtonPressed())
                {
                    _activity.OnBackPressed();
                    if (_activity.IsFinishing)
                    {
                        _messages.Enqueue("(l'application est fermée)");
                        Application.Current.SendSleep();
                    }
                }
            });
        }

        /// <summary>Answers the open alert: yes = its accept button, no = its cancel button.</summary>
        public string Answer(bool yes)
        {
            return Act(() => Answer((bool?)yes));
        }

        /// <summary>The Bluetooth reader reads CODE and sends it to the phone.</summary>
        public string Scan(string code)
        {
            long sent = System.Environment.TickCount64;
            if (BluetoothAdapter.DefaultAdapter.BondedDevices.First().Emit(code))
            {
                // The app reads the code on a thread of its own: wait until the main loop hears of it.
                var waited = System.Diagnostics.Stopwatch.StartNew();
                while (Looper.MainLooper.LastWork <= sent && waited.ElapsedMilliseconds < 3000)
                {
                    Thread.Sleep(20);
                }
            }
            else
            {
                _messages.Enqueue("(le lecteur Bluetooth n'est pas connecté)");
            }
            return Show();
        }

        /// <summary>The app goes to the background.</summary>
        public string Sleep()
        {
            return Act(() => Application.Current.SendSleep());
        }

        /// <summary>The app comes back to the foreground.</summary>
        public string Resume()
        {
            return Act(() => Application.Current.SendResume());
        }

        /// <summary>
        /// Waits until the main loop has had nothing to do for a moment and no async work is open, or
        /// the app waits for the user: an alert (at once) or a popup (after a longer quiet, as a popup
        /// may also show work in progress; one with a running activity indicator is waited for).
        /// Work still open after 5 s of quiet is taken as waiting too. Work queued to the thread pool
        /// (a list loading more) is waited for until it has started.
        /// </summary>
        public void WaitIdle()
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (waited.ElapsedMilliseconds < MaxWaitMilliseconds)
            {
                Thread.Sleep(20);
                Looper loop = Looper.MainLooper;
                long quiet = System.Environment.TickCount64 - loop.LastWork;
                if (!loop.IsEmpty || quiet < QuietMilliseconds || PopupShowsProgress() || LoadingShown() || ThreadPool.PendingWorkItemCount > 0)
                {
                    continue;
                }
                if (loop.OpenOperations == 0 || Alert != null || ActionSheet != null
                    || (PopupNavigation.PopupStack.Count > 0 && quiet >= 1500) || quiet >= 5000)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The loading indicator covers the screen while work runs on another thread (a list
        /// loading, a scan being checked), unless the app asks the user something over it.
        /// </summary>
        bool LoadingShown()
        {
            return ((Acr.UserDialogs.UserDialogsImpl)Acr.UserDialogs.UserDialogs.Instance).IsLoading
                && Alert == null && ActionSheet == null && PopupNavigation.PopupStack.Count == 0;
        }

        /// <summary>
        /// The popup on top shows a running activity indicator: work in progress on another thread
        /// (the synchronisation), not a wait for the user.
        /// </summary>
        static bool PopupShowsProgress()
        {
            try
            {
                return PopupNavigation.PopupStack.Count > 0 && Running(PopupNavigation.PopupStack.Last());
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                // the popups changed on the main loop meanwhile
                return true;
            }
        }

        static bool Running(Element element)
        {
            return element is ActivityIndicator indicator
                ? indicator.IsRunning && indicator.IsVisible
                : !(element is VisualElement visual && !visual.IsVisible) && ((IElementController)element).LogicalChildren.Any(Running);
        }

        void Crash(Exception e)
        {
            lock (_crashes) _crashes.Add(e);
            _messages.Enqueue("(erreur non traitée) " + e.GetType().Name + ": " + e.Message);
        }

        internal void Answer(bool? yes)
        {
            if (Alert != null)
            {
                AlertArguments alert = Alert;
                Alert = null;
                alert.SetResult(yes == true);
            }
            else if (ActionSheet != null)
            {
                Choose(yes == true ? ActionSheet.Destruction : ActionSheet.Cancel);
            }
            else
            {
                _messages.Enqueue("(aucune question ouverte)");
            }
        }

        internal void OnDateFocusRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                DateDialog = (DatePicker)sender;
                e.Result = true;
            }
        }

        internal void CloseDateDialog()
        {
            DateDialog = null;
        }

        internal void Choose(string button)
        {
            ActionSheetArguments sheet = ActionSheet;
            ActionSheet = null;
            sheet.SetResult(button);
        }

        internal string TakeMessages()
        {
            var messages = new List<string>();
            while (_messages.TryDequeue(out string message))
            {
                messages.Add(message);
            }
            return string.Join(System.Environment.NewLine, messages.Select(m => "> " + m));
        }

        Screen ScreenShown()
        {
            return _screen ?? new Screen(this);
        }

        string Act(Action action)
        {
            Run(() =>
            {
                try
                {
                    action();
                }
                catch (ArgumentException e)
                {
                    _messages.Enqueue("(" + e.Message + ")");
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            });
            // Twice with Show's: work the action starts off the main loop may put up its loading
            // indicator only after the first wait has seen the loop idle.
            WaitIdle();
            return Show();
        }

        string Show()
        {
            WaitIdle();
            return Screen();
        }

        static int Number(string words, out string rest)
        {
            string[] parts = words.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            rest = parts.Length > 1 ? parts[1] : string.Empty;
            return parts.Length > 0 && int.TryParse(parts[0], out int number) ? number : 0;
        }

        void OnActivityStarted(Intent intent)
        {
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                Looper.MainLooper.Post(() => activity.PerformCreate(null));
            }
            else
            {
                _messages.Enqueue("(ouverture de " + intent.Data + ")");
            }
        }

        void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        T Run<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }
    }
}
