/*
 * Drives the scan page through the app's host as a user would: by the Home keyboard popup, the
 * camera button and the Bluetooth reader. Each scan is checked three ways: on the screen, in the
 * scans the server received (read under its Gate lock), and in the Scan rows of the phone's
 * database. TypeCodes types every code but the last followed by md-add, then types the last and
 * validates, and waits for the page to settle. The cases cover a known instrument, unknown and
 * duplicate codes, a user with base rights, a code shared by two instruments, and an instrument
 * out of the perimeter online and offline. They also cover the refused camera licence and the
 * reader across a logout.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Models;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// Quick scan (job 16) and the Bluetooth reader (job 17), through the host: the Home scan buttons,
    /// the keyboard popup, the reader's "scan CODE", against the server's seed.
    /// </summary>
    public class ScanJobTests
    {
        /// <summary>A scan row of the local database.</summary>
        class ScanRow
        {
            /// <summary>
            /// These are only the columns the tests compare. Query fills them from SELECT * by
            /// matching column names.
            /// </summary>
            public string Marquage { get; set; }
            public Scan.ScanMethod Method { get; set; }
            public Scan.ScanAnalysis Analysis { get; set; }
            public bool IsInPerimeter { get; set; }
        }

        static List<ScanRow> LocalScans(Phone phone)
        {
            using (var database = phone.Database())
            {
                // Ordered by Id, so the rows compare in a fixed order.
                return database.Query<ScanRow>("SELECT * FROM Scan ORDER BY Id");
            }
        }

        static List<JObject> ServerScans(Phone phone)
        {
            lock (phone.Server.Gate)
            {
                // A copy of the list is taken under Gate, so later comparisons do not see the
                // server's list changing.
                return phone.Server.Scans.ToList();
            }
        }

        /// <summary>Types the codes in the keyboard popup (open on screen), one by one, and validates.</summary>
        static string TypeCodes(Phone phone, params string[] codes)
        {
            // Each code but the last is typed in element 2 and followed by md-add. A single code
            // skips the loop, and codes must hold at least one.
            for (int i = 0; i < codes.Length - 1; i++)
            {
                phone.Host.Type(2, codes[i]);
                phone.Host.Tap("md-add");
            }
            phone.Host.Type(2, codes[codes.Length - 1]);
            // The lookups run under the loading indicator. Settled waits for them and keeps the
            // messages shown meanwhile.
            return phone.Settled(phone.Host.Tap(AppResources.VALIDATE), AppResources.PAGE_NAME_SCAN);
        }

        /// <summary>On the scan page: opens the scan buttons and the keyboard popup.</summary>
        static void OpenKeyboard(Phone phone)
        {
            phone.Host.Tap("md-add");
            phone.Host.Tap("md-keyboard");
        }

        [Fact]
        public void AKeyboardScanFromHomeShowsTheInstrumentAndReachesTheServer()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("md-keyboard");

            string screen = TypeCodes(phone, "M0001");

            Assert.StartsWith("== " + AppResources.PAGE_NAME_SCAN + " ==", screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), screen);
            Assert.Contains("Ligne Multimètre numérique | 87V | M0001 | FLUKE", screen);
            Assert.Contains("md-check-circle | Multimètre numérique | M0001 | 87V", screen);
            JObject sent = Assert.Single(ServerScans(phone));
            // The server got one scan: the typed code as both marquage and scanned barcode, method
            // MANUAL, from SCAN_PAGE, judged OK.
            Assert.Equal(("M0001", "M0001", "MANUAL", "SCAN_PAGE", "OK"),
                ((string)sent["marquage"], (string)sent["scannedBarcode"], (string)sent["method"], (string)sent["page"], (string)sent["analysis"]));
            ScanRow stored = Assert.Single(LocalScans(phone));
            Assert.Equal(("M0001", Scan.ScanMethod.MANUAL, Scan.ScanAnalysis.OK, true), (stored.Marquage, stored.Method, stored.Analysis, stored.IsInPerimeter));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void AnUnknownCodeAndAnInstrumentScannedTwiceAreReportedAndAddNoCard()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("md-keyboard");

            // A known code, an unknown one, and then the first in lower case, which matches M0001
            // again and is reported as a duplicate.
            string screen = TypeCodes(phone, "M0001", "XYZ-404", "m0001");

            Assert.Contains("> " + string.Format(AppResources.INSTRUMENT_UNKNOWN, "XYZ-404"), screen);
            Assert.Contains("> " + string.Format(AppResources.SCANNED_BARCODE_FAILURE_DUPLICATE, "m0001"), screen);
            // Each code's result is shown with that code's instruments, not the next code's.
            Assert.DoesNotContain("> " + string.Format(AppResources.SCANNED_BARCODE_SUCCESS, "M0001"), screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), screen);
            // M0001's card appears once although it was scanned twice.
            Assert.Single(screen.Split('\n'), line => line.Contains("| M0001 |") && line.Contains("Ligne"));
            // Every scan is recorded, the unknown code as not found.
            Assert.Equal(new[] { "M0001:OK", "XYZ-404:NOT_FOUND", "m0001:OK" },
                ServerScans(phone).Select(s => (string)s["scannedBarcode"] + ":" + (string)s["analysis"]));
            Assert.Equal(new[] { Scan.ScanAnalysis.OK, Scan.ScanAnalysis.NOT_FOUND, Scan.ScanAnalysis.OK }, LocalScans(phone).Select(s => s.Analysis));

            // The instrument scanned twice is held once: its card removed, none is left to change.
            phone.Host.Tap("md-clear");
            phone.Host.Tap(AppResources.VALIDATE);
            screen = phone.Host.Tap(AppResources.LABEL_INSTRUMENT_MODIFY);
            Assert.Contains("> " + AppResources.NO_INSTRUMENT_SELECTED, screen);
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void AUserWithBaseRightsIsToldHeMayNotChangeTheScannedInstrument()
        {
            using var phone = new Phone();
            // mmartin has base rights. His scan is still sent, under his login.
            phone.LogIn("mmartin", "martin123");
            phone.Host.Tap("md-keyboard");

            string screen = TypeCodes(phone, "M0001");

            Assert.Contains("> " + AppResources.INSTRUMENT_UPDATE_UNAUTHORIZED, screen);
            Assert.DoesNotContain("md-check-circle", screen);
            Assert.Equal("mmartin", (string)Assert.Single(ServerScans(phone))["userLogin"]);
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void ACodeSharedByTwoInstrumentsOffersAChoiceAndAddsTheOneChosen()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("md-keyboard");

            // M0008's old marquage and M0009's CRIS id.
            string screen = TypeCodes(phone, "DUP-100");
            Assert.Contains("Ligne Clé dynamométrique | S.306-100 | M0008 | FACOM", screen);
            Assert.Contains("Ligne Clé dynamométrique | S.306-200 | M0009 | FACOM", screen);
            // Tapping M0009 in the choice keeps it. The server holds a DUP-100 scan for each
            // candidate, M0008 then M0009.
            screen = phone.Host.Tap("M0009");

            Assert.StartsWith("== " + AppResources.PAGE_NAME_SCAN + " ==", screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), screen);
            Assert.Contains("Ligne Clé dynamométrique | S.306-200 | M0009 | FACOM", screen);
            Assert.DoesNotContain("M0008", screen);
            Assert.Equal(new[] { "M0008", "M0009" }, ServerScans(phone).Where(s => (string)s["scannedBarcode"] == "DUP-100").Select(s => (string)s["marquage"]));
            // The keyboard is free again for the next code.
            OpenKeyboard(phone);
            screen = TypeCodes(phone, "M0002");
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 2), screen);
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void AnInstrumentOutOfThePerimeterIsNotAddedOnlineNorOffline()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("md-keyboard");

            // M0007 (site PARIS) is not among jdupont's instruments on the phone: online the
            // server judges the scan.
            string screen = TypeCodes(phone, "M0007");
            // Online, the server answers OUT_OF_BOUND and the screen reports the code as unknown.
            // Locally the row is stored with IsInPerimeter false.
            Assert.Contains("> " + string.Format(AppResources.INSTRUMENT_UNKNOWN, "M0007"), screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 0), screen);
            Assert.Equal("OUT_OF_BOUND", (string)Assert.Single(ServerScans(phone))["analysis"]);
            ScanRow online = Assert.Single(LocalScans(phone));
            Assert.Equal((Scan.ScanAnalysis.OUT_OF_BOUND, false), (online.Analysis, online.IsInPerimeter));

            ((ConnectivityImplementation)CrossConnectivity.Current).AirplaneMode = true;
            OpenKeyboard(phone);
            screen = TypeCodes(phone, "M0007");

            // Offline, the phone decides alone and shows a different message. Nothing more reaches
            // the server.
            Assert.Contains("> " + string.Format(AppResources.INSTRUMENT_OUT_OF_BOUNDS_OFFLINE, "M0007"), screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 0), screen);
            // Kept on the phone, unjudged, for the next synchronisation.
            Assert.Single(ServerScans(phone));
            Assert.Equal(new[] { Scan.ScanAnalysis.OUT_OF_BOUND, Scan.ScanAnalysis.NONE }, LocalScans(phone).Select(s => s.Analysis));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void TheCameraScanStopsAtTheRefusedLicence()
        {
            using var phone = new Phone();
            phone.LogIn();

            string screen = phone.Host.Tap("md-photo-camera");

            // The camera scan ends at the licence check: no scan is stored on either side and
            // App.IsScanning stays false.
            Assert.Contains("> Licence Scandit refusée : le scan par caméra est indisponible.", screen);
            Assert.Contains(string.Format(AppResources.INSTRUMENTS, 0), screen);
            Assert.False(App.IsScanning);
            Assert.Empty(ServerScans(phone));
            Assert.Empty(LocalScans(phone));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void TheBluetoothReaderChosenInThePopupConnectsScansAndIsDisconnectedAtLogout()
        {
            using var phone = new Phone();
            phone.LogIn();

            // The reader icon opens a popup to choose the scanner; choosing Lecteur Bluetooth
            // connects it.
            string screen = phone.Host.Tap("douchette_white.png");
            Assert.Contains(AppResources.LABEL_CHOOSE_BARCODE_SCANNER, screen);
            screen = phone.Host.Tap("Lecteur Bluetooth");
            Assert.Contains("> " + AppResources.BLUETOOTH_DEVICE_CONNECTED, screen);

            // An empty line from the reader is reported and leaves the reader taking the next code.
            Assert.Contains("> " + AppResources.SCANNED_BARCODE_FAILURE_EMPTY, phone.Host.Scan(""));
            // Host.Scan feeds a code as the reader would, and the scan is sent with method
            // QUICKSCAN.
            screen = phone.Host.Scan("M0001");
            Assert.Contains("Ligne Multimètre numérique | 87V | M0001 | FLUKE", screen);
            Assert.Equal("QUICKSCAN", (string)Assert.Single(ServerScans(phone))["method"]);

            phone.Host.Tap("☰ Menu");
            phone.Host.Tap("md-power-settings-new");
            // Answer(true) confirms the logout. The logout disconnects the reader, so the host
            // refuses a later code.
            screen = phone.Host.Answer(true);
            Assert.StartsWith("== " + AppResources.PAGE_NAME_LOGIN + " ==", screen);
            Assert.False(App.IsQuickscanConnected);
            Assert.Contains("(le lecteur Bluetooth n'est pas connecté)", phone.Host.Scan("M0002"));
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void AReaderScanWhereNoScanPageListensLeavesTheReaderWorkingOnTheNextScanPage()
        {
            using var phone = new Phone();
            phone.LogIn();
            phone.Host.Tap("douchette_white.png");
            phone.Host.Tap("Lecteur Bluetooth");
            phone.Host.Tap("☰ Menu");
            phone.Host.Tap(AppResources.PAGE_HOME);
            // This code is read on Home, where no scan page listens. It must neither be recorded
            // nor block the reader: the server later holds only M0001.
            phone.Host.Scan("M0002");
            // Already connected: the scan page opens at once.
            phone.Host.Tap("douchette_white.png");

            string screen = phone.Host.Scan("M0001");

            Assert.Contains("Ligne Multimètre numérique | 87V | M0001 | FLUKE", screen);
            Assert.Equal(new[] { "M0001" }, ServerScans(phone).Select(s => (string)s["scannedBarcode"]));
            Assert.Empty(phone.Host.Crashes);
        }
    }
}
