/*
 * Holds app-wide shared state in static fields and ties the user's utilization record to lifecycle
 * events. The constructor finishes async setup before showing a login page. Sleep ends the current
 * utilization and resume creates a new one, but only while a user is logged in and no scan is
 * running. Errors in those handlers go to the exception handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using MITEVEX.Views;
using System.Threading.Tasks;
using Plugin.Iconize;
using Plugin.Connectivity;
using SQLite.Net.Async;
using System.Threading;
using MITEVEX.Services;
using Acr.UserDialogs;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Abstracts;
using MITEVEX.Models;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Exceptions;
using Plugin.SecureStorage;
using MITEVEX.Views.Login;
using System.Security;
using System.Collections.Concurrent;
using Autofac;

namespace MITEVEX
{
    public partial class App : Application
    {
        public static BluetoothBarcodeScannerAbstract BluetoothBarcodeScanner;
        public static IUserMessages UserMessages;
        public static IFileHelper FileHelper;
        public static IVibrator Vibrator;
        public static bool IsScanning { get; set; }
        public static bool IsAwake;
        public static bool IsQuickscanConnected { get; set; }
        public static IScanner scanner;
        public static Locker QuickscanLocker { get; set; }
        public static Semaphore ManualScanLocker { get; set; }
        public static double DisplayScaleFactor { get; set; }

        public App ()
        {
            InitializeComponent();
            QuickscanLocker = new Locker();
            // The semaphore starts with zero free slots and a maximum of one, so any wait blocks
            // until some code releases it.
            ManualScanLocker = new Semaphore(0, 1);
            IsAwake = true;
            // Wait blocks the constructor until setup completes, so the icon setup and the first
            // page run against a configured app. A setup failure surfaces here wrapped in an
            // AggregateException.
            Task.Run(async () => await AppSetup.Setup()).Wait();
            AppSetup.InitializeIconize();
            MainPage = new LoginPage(false);
        }
        
        /// <summary>
        /// This handler is async void, so exceptions are caught inside because no caller can
        /// observe them.
        /// </summary>
        protected override async void OnSleep()
        {
            try
            {
                base.OnSleep();
                IsAwake = false;
                // While a scan runs, the utilization is left open.
                if (!IsScanning && LoggedUser.user != null)
                {
                    // Disposable services resolved in this scope are released when the using block
                    // ends.
                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        await scope.Resolve<IAuthenticationService>().EndCurrentUtilization(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        protected override async void OnResume()
        {
            try
            {
                base.OnResume();
                IsAwake = true;
                if (!IsScanning && LoggedUser.user != null)
                {
                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        await scope.Resolve<IUserService>().CreateUtilization(LoggedUser.IsLoggedOnline);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        protected override void OnStart ()
        {
            base.OnStart();
            // Unlike resume, start only marks the app awake and creates no utilization.
            IsAwake = true;
        }
    }
}
