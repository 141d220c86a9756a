/*
 * Checks the scan history pages through the app's host. OpenHistory puts on the server a scan of
 * M0002 from yesterday, logs in, scans M0001 and M0007 by keyboard and opens the history, so three
 * rows are expected. The tests compare the rows read from the screen with the CSV file the export
 * writes under the data folder's Documents. They do this on the all-scans tab, on the
 * out-of-perimeter tab, with a day picked in the date filter and after its reset. Finally, the
 * server is stopped before an export to check that the failure is reported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// Scan history (job 21) through the host: the Home "Historique" tile, its two tabs, the date
    /// filter and the CSV export, over scans made on the phone and one the server sends back.
    /// </summary>
    public class ScanHistoryJobTests
    {
        /// <summary>
        /// This is ten in the morning of the day before, local time. The server gets it in UTC, and
        /// the screen and file name show it as yesterday's date.
        /// </summary>
        static readonly DateTime Yesterday = DateTime.Today.AddDays(-1).AddHours(10);

        /// <summary>
        /// A phone whose user scanned M0002 yesterday on another phone (the login's synchronisation
        /// brings the scan), then scans M0001 and M0007 (out of the perimeter) and opens the history.
        /// </summary>
        static string OpenHistory(Phone phone)
        {
            lock (phone.Server.Gate)
            {
                phone.Server.AddScan("jdupont", new JObject
                {
                    ["date"] = Yesterday.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                    ["marquage"] = "M0002", ["scannedBarcode"] = "M0002", ["scannedBarcodeType"] = "MARQUAGE",
                    ["method"] = "MANUAL", ["page"] = "SCAN_PAGE", ["isInPerimeter"] = true
                }, single: false);
            }
            phone.LogIn();
            // On Home the keyboard button opens the popup directly. Element 2 is its code field,
            // and md-add adds the typed code before the next is typed.
            phone.Host.Tap("md-keyboard");
            phone.Host.Type(2, "M0001");
            phone.Host.Tap("md-add");
            phone.Host.Type(2, "M0007");
            phone.Host.Tap(AppResources.VALIDATE);
            phone.Host.Tap("☰ Menu");
            phone.Host.Tap(AppResources.PAGE_HOME);
            // Settled waits while the page loads its list, then returns the screen with the
            // messages shown meanwhile.
            return phone.Settled(phone.Host.Tap(AppResources.PAGE_NAME_HISTORIC), AppResources.PAGE_NAME_ALL_SCANS);
        }

        /// <summary>The history rows shown, each as "marquage analysis".</summary>
        static string[] Rows(string screen)
        {
            // The two groups are swapped: a line "] Ligne md-x | A | M0001 |" gives "M0001 A".
            return Regex.Matches(screen, @"\] Ligne md-[a-z-]+ \| ([^|]+) \| (\S+) \|").Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
        }

        /// <summary>Exports the scans shown and returns the file's name and lines.</summary>
        static (string Name, string[] Lines) Export(Phone phone)
        {
            string folder = Path.Combine(phone.DataFolder, "Documents");
            // Earlier exports are deleted first, so Assert.Single below finds only the file
            // written by this export.
            foreach (string old in Directory.GetFiles(folder, "scans_*.csv"))
            {
                File.Delete(old);
            }
            string screen = phone.Host.Tap(AppResources.DOWNLOAD_SCANS);
            Assert.Contains(AppResources.DOWNLOAD_FINISHED, screen);
            Assert.Contains(AppResources.MESSAGE_SCANS_EXTRACTED, screen);
            // Back leaves what the download showed, so the history page is under the next tap.
            phone.Host.Back();
            string file = Assert.Single(Directory.GetFiles(folder, "scans_*.csv"));
            return (Path.GetFileName(file), File.ReadAllLines(file));
        }

        [Fact]
        public void TheHistoryListsAllScansAndThoseOutOfThePerimeterAndExportsThemAsCsv()
        {
            using var phone = new Phone();

            string screen = OpenHistory(phone);

            Assert.StartsWith("== " + AppResources.PAGE_NAME_ALL_SCANS + " ==", screen);
            string outOfPerimeter = AppResources.INVENTORY_STATE_OUT_OF_BOUND, validated = AppResources.INVENTORY_STATE_VALIDATED;
            Assert.Equal(new[] { "M0007 " + outOfPerimeter, "M0001 " + validated, "M0002 " + validated }, Rows(screen));
            Assert.Contains(" | " + Yesterday.ToString("dd/MM/yyyy") + " | ", screen);
            var (_, lines) = Export(phone);
            Assert.Equal("Marquage;Date;Page;Type de scan;Marque;Modele;Analyse", lines[0]);
            Assert.Equal(new[] { "M0007", "M0001", "M0002" }, lines.Skip(1).Select(l => l.Split(';')[0]));
            // lines[2] is M0001's line. Its brand and model, FLUKE and 87V, come from the
            // instruments the export asks the server for.
            Assert.EndsWith(";Scan;MARQUAGE;FLUKE;87V;" + validated, lines[2]);

            screen = phone.Host.Tap(outOfPerimeter);

            Assert.StartsWith("== " + outOfPerimeter + " ==", screen);
            Assert.Equal(new[] { "M0007 " + outOfPerimeter }, Rows(screen));
            Assert.Equal(new[] { "M0007" }, Export(phone).Lines.Skip(1).Select(l => l.Split(';')[0]));

            // The server gone as the export asks it for the instruments: the failure is reported,
            // not a finished download.
            phone.StopServer();
            // ServerJustFound makes the app take the server as reachable for 5 s, so the export
            // does reach the stopped server rather than stopping at the connectivity check.
            Phone.ServerJustFound();
            screen = phone.Host.Tap(AppResources.DOWNLOAD_SCANS);
            Assert.Contains("> " + AppResources.WEBSERVER_NOT_REACHABLE, screen);
            Assert.DoesNotContain(AppResources.DOWNLOAD_FINISHED, screen);
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void TheDateFilterShowsAndExportsOnlyThatDaysScansUntilReset()
        {
            using var phone = new Phone();
            OpenHistory(phone);

            string screen = phone.Host.Tap(AppResources.OPEN_DATEPICKER);
            // The date dialog's element number is read right after the "-- Calendrier --" heading.
            int dialog = int.Parse(Regex.Match(screen, @"-- Calendrier --\s*\[(\d+)\] Date").Groups[1].Value);
            // The date is picked in its fr-FR short form, dd/MM/yyyy.
            screen = phone.Settled(phone.Host.Pick(dialog, Yesterday.ToString("d", new CultureInfo("fr-FR"))), AppResources.PAGE_NAME_ALL_SCANS);

            Assert.Contains(AppResources.LABEL_SELECTED_DATE, screen);
            Assert.Contains(Yesterday.ToString("dd/MM/yyyy"), screen);
            Assert.Equal(new[] { "M0002 " + AppResources.INVENTORY_STATE_VALIDATED }, Rows(screen));
            var (name, lines) = Export(phone);
            // The file is named after the filtered day, with a time part of 000000.
            Assert.Equal("scans_" + Yesterday.ToString("ddMMyyyy") + " 000000.csv", name);
            Assert.Equal(new[] { "M0002" }, lines.Skip(1).Select(l => l.Split(';')[0]));

            // md-highlight-off resets the filter, so all three rows come back.
            screen = phone.Settled(phone.Host.Tap("md-highlight-off"), AppResources.PAGE_NAME_ALL_SCANS);

            Assert.DoesNotContain(AppResources.LABEL_SELECTED_DATE, screen);
            Assert.Equal(3, Rows(screen).Length);
            Assert.Empty(phone.Host.Crashes);
        }
    }
}
