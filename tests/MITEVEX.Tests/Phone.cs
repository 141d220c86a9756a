using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Acr.UserDialogs;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MITEVEX.Droid;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Server;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// A phone of its own for one test: the app started through MainActivity in the host, on a fresh
    /// data folder, against the replacement server started in this process. Disposing it ends the
    /// app's process: the statics a new process would not have are cleared.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        /// <summary>The server's address: MITEVEX_SERVER_URL when the run sets it, else the default one.</summary>
        static readonly string Given = Environment.GetEnvironmentVariable("MITEVEX_SERVER_URL");
        static readonly string Url = Given ?? ServerHost.DefaultUrl;

        WebApplication _server;

        public Phone(Action<JObject> editSeed = null)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "mitevex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", DataFolder);
            Environment.SetEnvironmentVariable("MITEVEX_SERVER_URL", Url);
            StartServer(editSeed);
            Host = new Host(() => new MainActivity());
            FirstScreen = Host.Start();
        }

        public Host Host { get; }

        public string DataFolder { get; }

        /// <summary>The screen shown when the app has started.</summary>
        public string FirstScreen { get; }

        /// <summary>What the server holds.</summary>
        internal Store Server
        {
            get { return _server.Services.GetRequiredService<Store>(); }
        }

        /// <summary>Starts the server afresh (nothing posted, no session known), with its seed changed by editSeed.</summary>
        public void StartServer(Action<JObject> editSeed = null)
        {
            StopServer();
            _server = ServerHost.Start(Url, editSeed: editSeed).GetAwaiter().GetResult();
        }

        public void StopServer()
        {
            _server?.DisposeAsync().AsTask().Wait();
            _server = null;
        }

        /// <summary>Closes the news popup shown over the login page, logs in and returns the screen then shown.</summary>
        public string LogIn(string login = "jdupont", string password = "dupont123")
        {
            Host.Back();
            Host.Type(1, login);
            Host.Type(2, password);
            return Host.Tap("md-done");
        }

        /// <summary>The local database of the app.</summary>
        public SQLite.SQLiteConnection Database()
        {
            return new SQLite.SQLiteConnection(Path.Combine(DataFolder, "MITEVEX.db"));
        }

        /// <summary>The tables of the app's database, in ordinal order.</summary>
        internal static readonly string[] Tables =
        {
            "Connection", "IneligibleMarquage", "Instrument", "InstrumentAttr", "InstrumentInstrumentsUpdate",
            "InstrumentNotifications", "InstrumentUser", "InstrumentsInventory", "InstrumentsUpdate", "Intervention",
            "InterventionRequestDispatchProperties", "InterventionRequestDispatchPropertiesCoordinates",
            "InterventionRequestIntrument", "InterventionRequestModel", "InterventionRequestSupplierProperties",
            "PreferencesInterventionRequest", "Role", "Scan", "ScanCounter", "User", "Utilization"
        };

        /// <summary>The network status the app keeps for 5 s runs out: the next check probes the server.</summary>
        internal static void ForgetLastServerCheck()
        {
            SetChecker("_lastCheckWebserviceOnline", DateTime.MinValue);
        }

        /// <summary>The app found the server a moment ago: for 5 s it takes it as reachable, even once stopped.</summary>
        internal static void ServerJustFound()
        {
            SetChecker("_lastCheckWebserviceOnline", DateTime.UtcNow);
            SetChecker("_previousStatus", ConnectivityCheckerStatus.ONLINE);
        }

        static void SetChecker(string field, object value)
        {
            typeof(ConnectivityChecker).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ConnectivityChecker.Instance, value);
        }

        /// <summary>The phone in airplane mode until disposed; back online, the app checks the server again when it next needs it.</summary>
        internal static IDisposable Offline()
        {
            var network = (ConnectivityImplementation)CrossConnectivity.Current;
            network.AirplaneMode = true;
            return new Back(() =>
            {
                network.AirplaneMode = false;
                ForgetLastServerCheck();
            });
        }

        sealed class Back : IDisposable
        {
            readonly Action _action;

            public Back(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                _action();
            }
        }

        /// <summary>
        /// The page once the work it shows under the loading indicator is done (it runs off the main
        /// loop, which the host may take as done on a busy machine), with the messages shown meanwhile.
        /// The screen is not read while it loads: a list row read then would appear, and load more.
        /// </summary>
        internal string Settled(string screen, string page)
        {
            if (!screen.StartsWith("== " + page + " ==") || !screen.Contains("(chargement : "))
            {
                return screen;
            }
            var dialogs = (UserDialogsImpl)UserDialogs.Instance;
            for (int i = 0; i < 300 && dialogs.IsLoading; i++)
            {
                Thread.Sleep(100);
            }
            return Host.Screen() + string.Concat(screen.Split('\n').Where(line => line.StartsWith("> ")).Select(line => line + "\n"));
        }

        public void Dispose()
        {
            Host.Dispose();
            StopServer();
            LoggedUser.user = null;
            LoggedUser.IsLogged = false;
            LoggedUser.IsLoggedOnline = false;
            typeof(ConnectivityChecker).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            MITEVEX.Views.Menu.Menu.VIEW_MODEL = new MITEVEX.ViewModels.MenuViewModel();
            ((Plugin.Connectivity.ConnectivityImplementation)Plugin.Connectivity.CrossConnectivity.Current).AirplaneMode = false;
            SQLite.SQLiteAsyncConnection.ResetPool();
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", null);
            Environment.SetEnvironmentVariable("MITEVEX_SERVER_URL", Given);
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>Reading the screens the host shows: the elements' numbers, the instrument lists' rows.</summary>
    static class Screens
    {
        /// <summary>The Home tile of My instruments.</summary>
        internal static readonly string MyInstruments = AppResources.PAGE_NAME_INSTRUMENTS.ToUpper();

        /// <summary>
        /// The number of the first element whose text starts with text, below the line showing label.
        /// </summary>
        internal static string After(string screen, string label, string text)
        {
            string[] lines = screen.Split('\n');
            int start = Array.FindIndex(lines, l => l.Contains(label));
            Assert.True(start >= 0, "no « " + label + " » on the screen:\n" + screen);
            var element = new Regex(@"\[(\d+)\] (?:\w+ )?" + Regex.Escape(text));
            foreach (string line in lines.Skip(start + 1))
            {
                Match match = element.Match(line);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            throw new Xunit.Sdk.XunitException("no « " + text + " » below « " + label + " »:\n" + screen);
        }

        /// <summary>The number of the first element whose line holds element, below the first line that holds anchor.</summary>
        internal static string Below(string screen, string anchor, string element)
        {
            string[] lines = Lines(screen);
            int row = Array.FindIndex(lines, l => l.Contains(anchor));
            string found = lines.Skip(row + 1).First(l => l.Contains(element));
            return Regex.Match(found, @"\[(\d+)\]").Groups[1].Value;
        }

        /// <summary>The list rows shown (the instruments' lines).</summary>
        internal static string[] Rows(string screen)
        {
            return Lines(screen).Where(l => Regex.IsMatch(l, @"^\[\d+\] Ligne .*\| M\d{4} \|")).ToArray();
        }

        internal static string Marquage(string row)
        {
            return Regex.Match(row, @"\| (M\d{4}) \|").Groups[1].Value;
        }

        static string[] Lines(string screen)
        {
            return screen.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Select(l => l.Trim()).ToArray();
        }
    }
}
