/*
 * Tests the synchronisation run from the menu's Sync item after the login's own sync. Local work
 * is written straight through the IDatabase resolved from the Autofac container, and log files
 * through App.FileHelper. A sync must send that work to the fake server and clear it locally, pull
 * server changes into the instrument and notification tables, and upload and then delete the log
 * files. Offline, the sync keeps everything and logs the error, which the next sync sends. Scans
 * already sent are pruned to the newest 1000 of the last 30 days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MITEVEX.Exceptions;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Views.Menu;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// J5 synchronisation, after the login and from the menu's Sync item.
    /// </summary>
    public class SyncJobTests
    {
        [Fact]
        public async Task The_menu_sync_sends_the_local_work_and_brings_back_what_changed_on_the_server()
        {
            using var phone = new Phone();
            phone.LogIn();
            // The login's synchronisation brought the user's instruments, favourites and notifications.
            using (var db = phone.Database())
            {
                // The seed gives the logged-in user nine instrument links, two of them favourites,
                // and two notifications.
                Assert.Equal(9, db.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentUser"));
                Assert.Equal(new[] { "M0001", "M0002" }, db.QueryScalars<string>("SELECT InstrumentId FROM InstrumentUser WHERE Favorite = 1 ORDER BY InstrumentId"));
                Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentNotifications"));
            }

            // Work left by an offline session, and an error it logged.
            await LeaveOfflineWork();
            // Meanwhile a colleague changed the state of a followed instrument.
            lock (phone.Server.Gate)
            {
                // Set changes the instrument's state on the server as made by another login, so
                // the sync must pull the change and raise a notification.
                phone.Server.Set(phone.Server.ByMarquage("M0001"), "etat", "Dormant", "mmartin");
            }

            phone.Host.Tap("Menu");
            // Taken before the tap: LastPullDate must be no earlier than this, with one second of
            // slack.
            var before = DateTime.Now;
            string screen = phone.Host.Tap(AppResources.MENU_ITEM_SYNC);

            Assert.Contains(AppResources.SYNCHRONIZATION_MESSAGE_STEP_SYNC_INTERVENTIONS, screen);
            Assert.True(Menu.VIEW_MODEL.LastPullDate >= before.AddSeconds(-1));
            // The menu shows the last pull date in dd/MM/yyyy HH:mm.
            Assert.Contains(string.Format(AppResources.LABEL_MENU_LAST_SYNCHRONISATION_DATE, Menu.VIEW_MODEL.LastPullDate.ToString("dd/MM/yyyy HH:mm")), screen);
            var server = phone.Server;
            // Each piece of offline work must have reached the server: the scan, the intervention,
            // the request, the ended connection, and the log file's text as a bug.
            Assert.Contains(server.Scans, s => (string)s["scannedBarcode"] == "M0005" && (string)s["userLogin"] == "jdupont");
            Assert.Contains(server.Interventions, i => (string)i["marquage"] == "M0008");
            Assert.Contains(server.Requests, r => r["instruments"].Values<string>().Contains("M0009"));
            Assert.Contains(server.Connections, c => (string)c["deviceIdentifier"] == "offline-session");
            Assert.Contains(server.Bugs, b => b["content"].ToString().Contains("an error logged offline"));
            using (var db = phone.Database())
            {
                // The sent scan stays on the phone with its analysis set to OK, while sent
                // interventions, requests and ended connections are removed.
                Assert.Equal((int)Scan.ScanAnalysis.OK, db.ExecuteScalar<int>("SELECT Analysis FROM Scan WHERE ScannedBarcodeValue = 'M0005'"));
                Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Intervention"));
                Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM InterventionRequestModel"));
                Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Connection WHERE DeconnectionHour IS NOT NULL"));
                // The other login's change is pulled, and a new notification keeps the old state.
                Assert.Equal("Dormant", db.ExecuteScalar<string>("SELECT Etat FROM Instrument WHERE Marquage = 'M0001'"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentNotifications WHERE Marquage = 'M0001' AND OldValue = 'Utilisable'"));
            }
            // The uploaded log file is deleted.
            Assert.Empty(await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles));
            // There are three notifications, the two from the login's sync and the new one, and
            // the count shows once the menu is closed.
            Assert.Contains(string.Format(AppResources.NOTIFICATION_NUMBER, 3), phone.Host.Tap("Fermer le menu"));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public async Task Offline_the_sync_keeps_the_local_work_and_the_error_it_logged_goes_out_with_the_next_one()
        {
            using var phone = new Phone();
            phone.LogIn();
            // An unsent intervention is written straight into the local database.
            await AppContainer.Container.Resolve<IDatabase>().InsertInterventionsAsync(new List<Intervention>
            {
                new Intervention { Inventaire = true, Marquage = "M0008", ResultingStatus = "Utilisable", Comment = "Inventaire" }
            });
            phone.Host.Tap("Menu");

            // Within the Offline scope the sync sends nothing: the menu stays with the network
            // message, and the intervention stays local.
            using (Phone.Offline())
            {
                string screen = phone.Host.Tap(AppResources.MENU_ITEM_SYNC);

                Assert.StartsWith("== " + AppResources.PAGE_NAME_MENU + " ==", screen);
                Assert.Contains(AppResources.NETWORK_IS_NOT_AVAILABLE, screen);
                Assert.Empty(phone.Server.Interventions);
                using (var db = phone.Database())
                {
                    Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Intervention"));
                }
            }
            // Back online, the next sync sends the intervention, and also sends as a bug the
            // NetworkUnavailableException that the offline attempt logged.
            phone.Host.Tap(AppResources.MENU_ITEM_SYNC);

            Assert.Contains(phone.Server.Interventions, i => (string)i["marquage"] == "M0008");
            Assert.Contains(phone.Server.Bugs, b => b["content"].ToString().Contains(typeof(NetworkUnavailableException).FullName));
            Assert.Empty(await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public async Task The_sync_keeps_on_the_phone_the_last_1000_scans_of_the_last_30_days()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("Menu");
            var now = DateTime.Now;
            var database = AppContainer.Container.Resolve<IDatabase>();

            // Scans already sent: one of 40 days ago and ten of today.
            await database.InsertModel(SentScans(Enumerable.Range(0, 10).Select(n => now.AddMinutes(-n)).Prepend(now.AddDays(-40))));
            phone.Host.Tap(AppResources.MENU_ITEM_SYNC);
            using (var db = phone.Database())
            {
                // The 40-day-old scan is pruned, and the ten recent ones are kept.
                Assert.Equal(10, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Scan"));
            }

            // 995 more of the last days: the 5 oldest of all go.
            await database.InsertModel(SentScans(Enumerable.Range(1, 995).Select(n => now.AddHours(-n / 2.0))));
            phone.Host.Tap(AppResources.MENU_ITEM_SYNC);
            using (var db = phone.Database())
            {
                Assert.Equal(1000, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Scan"));
                // Keeping the newest 1000 drops the five oldest, n = 991 to 995. The oldest left
                // is n = 990, 495 h back, compared within one second.
                Assert.Equal(now.AddHours(-990 / 2.0), DateTime.Parse(db.ExecuteScalar<string>("SELECT MIN(Date) FROM Scan"), CultureInfo.InvariantCulture), TimeSpan.FromSeconds(1));
            }
            Assert.Empty(phone.Host.Crashes);
        }

        /// <summary>
        /// Builds already-sent scans (server id 1, analysis OK) of one barcode at the given dates,
        /// so the sync only has to prune them.
        /// </summary>
        static List<Scan> SentScans(IEnumerable<DateTime> dates) => dates.Select(date => new Scan
        {
            ServerId = 1, Date = date, Method = Scan.ScanMethod.MANUAL, Page = Scan.ScanPage.SCAN_PAGE, Analysis = Scan.ScanAnalysis.OK,
            ScannedBarcodeValue = "M0005", Marquage = "M0005", UserLogin = "jdupont", IsInPerimeter = true
        }).ToList();

        /// <summary>
        /// Writes the work an offline session leaves behind: an ended connection with one
        /// utilization three hours ago, a scan without a server id, an intervention, an
        /// intervention request with a dispatch planned seven days ahead, and a log file.
        /// </summary>
        static async Task LeaveOfflineWork()
        {
            var hour = DateTime.Now.AddHours(-3);
            var database = AppContainer.Container.Resolve<IDatabase>();
            await database.InsertConnectionWithUtilizationsAsync(new Connection
            {
                ConnectionHour = hour, DeconnectionHour = hour.AddHours(1), DeviceIdentifier = "offline-session", CreatedOffline = true,
                Utilizations = new List<Utilization> { new Utilization { Beginning = hour, End = hour.AddHours(1), CreatedOffline = true } }
            });
            await database.InsertScanAsync(new Scan
            {
                Date = hour.AddMinutes(5), Method = Scan.ScanMethod.MANUAL, Page = Scan.ScanPage.SCAN_PAGE,
                ScannedBarcodeValue = "M0005", Marquage = "M0005", UserLogin = "jdupont", IsInPerimeter = true
            });
            await database.InsertInterventionsAsync(new List<Intervention>
            {
                new Intervention { Inventaire = true, Marquage = "M0008", ResultingStatus = "Utilisable", Comment = "Inventaire" }
            });
            await database.InsertInterventionRequestAsync(new InterventionRequestModel
            {
                SupplierProperties = new InterventionRequestSupplierProperties { InterventionTypeID = 1, LocationTypeID = 1, SupplierType = "internal", SupplierID = 10 },
                DispatchProperties = new InterventionRequestDispatchProperties
                {
                    DispatchProjected = "later", DispatchDateProjected = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"),
                    Coordinates = new InterventionRequestDispatchPropertiesCoordinates { SenderID = 1, CarrierMode = "self" }
                },
                Instruments = new List<InterventionRequestIntrument> { new InterventionRequestIntrument { IdMarquage = "M0009" } }
            });
            // The log directory is created first so the file can be saved into it.
            await App.FileHelper.CreateDirectory(ExceptionHandler.DirectoryLogFiles);
            await App.FileHelper.SaveTextFileInDirectory("offline.log", ExceptionHandler.DirectoryLogFiles, "an error logged offline");
        }
    }
}
