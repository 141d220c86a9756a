using System;
using System.IO;
using System.Reflection;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MITEVEX.Droid;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Server;
using Newtonsoft.Json.Linq;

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
}
