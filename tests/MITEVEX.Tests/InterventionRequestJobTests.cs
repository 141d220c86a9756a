/*
 * Drives the intervention-request basket, its wizard and its history end to end, each test
 * building a Phone (sometimes with a seed callback that edits the replacement server's JSON before
 * start), acting through the host, then reading back the text screen, the server's stored requests
 * and instruments, and the phone's local database. A screen is plain text in which each element is
 * a line "[n] label". Number turns a label into that n, so every lookup must use the screen that
 * is current when it runs. OpenBasket (log in, open the basket) comes first, and ConnectReader and
 * OpenHistory build on it. Each test ends by checking that the host recorded no crash.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// Jobs 19 and 20: an intervention request made through the wizard, and the history of the
    /// requests, driven through the host against the replacement server.
    /// </summary>
    public class InterventionRequestJobTests
    {
        [Fact]
        public void WizardSendsTheRequestAndTheResponseListsAcceptedAndRefusedInstrumentsAndSavesThePdf()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                // OpenBasket must run before ConnectReader, because the reader is reached through
                // the basket's own md-add button.
                OpenBasket(phone);
                ConnectReader(host);
                host.Scan("M0001");
                host.Tap("md-add");
                string screen = host.Tap("md-search");
                // The search result row is found by its label and tapped through its element
                // number, passed as text.
                screen = host.Tap(Number(screen, "Ligne Oscilloscope | M0002").ToString());
                screen = host.Tap("md-check");
                // The basket now holds M0001 from the reader and M0002 from the search, so the
                // count reads 2.
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 2), screen);
                // Meanwhile another request takes the oscilloscope on the server.
                lock (phone.Server.Gate)
                {
                    // Marking M0002 as in intervention on the server after it entered the basket
                    // is what makes the response below list one accepted and one refused
                    // instrument.
                    Instrument(phone, "M0002")["encoursBool"] = true;
                }

                // The Next tap lands on the Prestation page, and its screen is handed to
                // FillPrestation, which reads field numbers from it and ends on the Expedition
                // page.
                FillPrestation(host, host.Tap("ButtonNextPage"));
                // A week ahead keeps the dispatch date valid. A past date is refused, as a later
                // test shows.
                DateTime dispatch = DateTime.Today.AddDays(7);
                // The date field is looked up on a fresh screen, since FillPrestation's last tap
                // changed it, and the value is entered in dd/MM/yyyy.
                host.Pick(Number(host.Screen(), "Date "), dispatch.ToString("dd/MM/yyyy"));
                host.Tap("ButtonNextPage");
                host.Tap("ButtonNextPage");
                screen = host.Tap(AppResources.CONFIRM);

                Assert.StartsWith("== " + AppResources.INTERVENTION_REQUEST_MADE + " ==", screen);
                // One accepted (M0001) and one refused (M0002) instrument give the count 1 in both
                // messages.
                Assert.Contains(string.Format(AppResources.INTERVENTION_REQUEST_VALIDATED_INSTRUMENTS, 1), screen);
                Assert.Contains(string.Format(AppResources.INTERVENTION_REQUEST_INVALID_INSTRUMENTS, 1), screen);
                Assert.Contains("Ligne md-check-circle | Multimètre numérique | M0001", screen);
                // The .* parts let the refused row carry its icon and its refusal reason around
                // the label.
                Assert.Matches("Ligne .*Oscilloscope \\| M0002 .*Instrument déjà en cours d'intervention", screen);
                JObject request = phone.Server.Requests.Last();
                // The saved request lists only M0001, so the refused oscilloscope is kept out of
                // what the server stores.
                Assert.Equal(new[] { "M0001" }, request["instruments"].Values<string>());
                Assert.Equal("ACME Étalonnage", (string)request["supplier"]);
                Assert.Equal("Étalonnage", (string)request["interventionType"]);
                // A day picked as dd/MM/yyyy reaches the server as yyyy-MM-ddT00:00:00, with the
                // time set to midnight.
                Assert.Equal(dispatch.ToString("yyyy-MM-dd'T'00:00:00"), (string)request["expectedDate"]);
                Assert.Equal("awaiting_dispatch", (string)request["status"]);
                // LocalEncours reads the Encours column of the phone's SQLite Instrument table; 1
                // means the phone marked M0001 as in intervention.
                Assert.Equal(1, LocalEncours(phone, "M0001"));

                host.Tap(AppResources.LABEL_INTERVENTION_PDF);
                // The PDF is matched by the request number the server assigned, read from the
                // stored request.
                AssertPdfSaved(phone, (string)request["interventionRequestNumber"]);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void BasketTakesAnEligibleInstrumentOnceAndRefusesUnknownAndIneligibleOnes()
        {
            // M0008 is in an open request the phone has not heard of: only the server's list of
            // ineligible instruments tells. M0005's maker is not known.
            using (var phone = new Phone(seed =>
            {
                ((JArray)seed["interventionRequests"]).Add(Request(903, "DI-2024-0020", "M0008", "awaiting_dispatch", DateTime.Today.AddDays(3)));
                // A null maker checks that an instrument without one still enters the basket and
                // is still counted only once.
                seed["instruments"].Single(i => (string)i["marquage"] == "M0005")["constructeur"] = JValue.CreateNull();
            }))
            {
                var host = phone.Host;
                OpenBasket(phone);
                ConnectReader(host);

                host.Scan("M0001");
                // A second read of the same code must leave the count at 1 and keep a single row.
                string twice = host.Scan("M0001");
                string ineligible = host.Scan("M0008");
                string unknown = host.Scan("ZZZ");

                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), twice);
                // "Ligne md-comment .*M0001" matches the basket row of M0001, and Single proves
                // the second scan added no duplicate row.
                Assert.Single(Regex.Matches(twice, "Ligne md-comment .*M0001"));
                // The seeded open request exists only on the server, so the refusal can only come
                // from the server's list of ineligible instruments.
                Assert.Contains(string.Format(AppResources.SCANNED_BARCODE_FAILURE_NOT_ELIGIBLE, "M0008"), ineligible);
                Assert.Contains(string.Format(AppResources.INSTRUMENT_UNKNOWN, "ZZZ"), unknown);
                // An unknown code leaves the basket at its earlier count of 1.
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), unknown);

                host.Scan("M0005");
                string noMaker = host.Scan("M0005");
                // M0001 plus M0005 give 2, so the second read of M0005 was not counted.
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 2), noMaker);
                Assert.Single(Regex.Matches(noMaker, "Ligne md-comment .*M0005"));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void SearchKeepsTheSelectionThroughAFilterAndSelectAllTakesThePagesLoadedAfterIt()
        {
            // 25 more FLUKE multimeters: the brand filter lists 26, in three pages.
            using (var phone = new Phone(seed =>
            {
                // Copies are cloned from M0001, so they share its maker FLUKE and its model 87V.
                JToken model = seed["instruments"].Single(i => (string)i["marquage"] == "M0001");
                // i from 11 to 35 gives 25 markings, M0011 to M0035. With M0001 the brand filter
                // then lists 26.
                for (int i = 11; i <= 35; i++)
                {
                    var copy = (JObject)model.DeepClone();
                    copy["marquage"] = "M00" + i;
                    copy["id"] = 0;
                    ((JArray)seed["instruments"]).Add(copy);
                }
            }))
            {
                var host = phone.Host;
                OpenBasket(phone);
                host.Tap("md-add");
                host.Tap("md-search");
                // M0001 is selected before filtering, so the check at the end can confirm its
                // selection survived the filter.
                host.Tap("M0001");
                string screen = host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE);
                // The element between the "] Marque" and "] Zone" lines is the brand filter, found
                // by Screens.Below on the current screen.
                host.Tap(Screens.Below(screen, "] Marque", "] Zone"));
                // The text goes to element number 2 of the current screen, the filter's search
                // field.
                host.Type(2, "FL");
                host.Tap("FLUKE");
                host.Tap(AppResources.VALIDATE);
                screen = host.Tap("Valider les filtres");
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 26), screen);
                // \s* and \[\d+\] let the checkbox image be its own element line just after the
                // M0001 row.
                Assert.Matches(@"M0001 \| FLUKE \| 87V\s*\[\d+\] Image ic_checkbox_on.png", screen);

                // All selected, then scrolled down to the last before confirming.
                screen = host.Tap("md-select-all");
                // Up to 50 idle waits let the pages loaded after select-all arrive until M0035,
                // the last copy, is on screen. If it never shows, the test confirms anyway and the
                // count check below fails.
                for (int i = 0; i < 50 && !screen.Contains("| M0035 |"); i++)
                {
                    host.WaitIdle();
                    screen = host.Screen();
                }
                screen = host.Tap("md-check");

                Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_BASKET + " ==", screen);
                // 26 in the basket proves select-all also took the rows loaded after it was
                // tapped.
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 26), screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void WizardRefusesAnEmptyBasketAnEmptyRequiredFieldAndAPastDispatchDate()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                OpenBasket(phone);
                // Next on an empty basket stays on the basket page and shows the no-instrument
                // message.
                string screen = host.Tap("ButtonNextPage");
                Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_BASKET + " ==", screen);
                Assert.Contains(AppResources.INTERVENTION_REQUEST_NO_INSTRUMENT_SELECTED, screen);

                host.Tap("md-add");
                host.Tap("md-keyboard");
                // The marking is typed into the field found by its label instead of being read by
                // the reader.
                host.Type(Number(host.Screen(), "Champ " + AppResources.LABEL_INSTRUMENT_MARKING), "M0005");
                host.Tap(AppResources.VALIDATE);
                host.Tap("ButtonNextPage");
                // The first Next reached the Prestation page; this second one, with nothing filled
                // in, stays there and reports the empty intervention type.
                screen = host.Tap("ButtonNextPage");
                Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_REQUEST + " ==", screen);
                Assert.Contains(string.Format(AppResources.FORM_INPUT_ERROR_EMPTY, "Type d'intervention"), screen);

                FillPrestation(host, screen);
                // Yesterday's date must be refused as a dispatch date.
                host.Pick(Number(host.Screen(), "Date "), DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"));
                screen = host.Tap("ButtonNextPage");
                Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_EXPEDITION + " ==", screen);
                Assert.Contains(string.Format(AppResources.FORM_INPUT_ERROR_INVALID_DATE, "Date d'expédition"), screen);
                // Closed requests are ignored: only an open request holding M0005 would mean the
                // wizard sent something despite the errors.
                Assert.Empty(phone.Server.Requests.Where(r => r["instruments"].Values<string>().Contains("M0005") && (string)r["status"] != "closed"));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void OfflineTheBasketSaysSoAndKeepsItsScanButtonsNextStepAndHistoryShut()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                ((ConnectivityImplementation)CrossConnectivity.Current).AirplaneMode = true;
                // Login is done online first; airplane mode is then set on the connectivity
                // implementation, so the basket opens offline.
                string screen = host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE.ToUpper());

                Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_BASKET + " ==", screen);
                Assert.Contains(AppResources.CONNECT_TO_NETWORK_INTERVENTION_REQUEST, screen);
                // Offline, the history entry is not shown at all.
                Assert.DoesNotContain(AppResources.MANAGE_INTERVENTION_REQUEST_TITLE, screen);
                Assert.Contains("Bouton md-add (inactif)", screen);
                Assert.Contains("Zone ButtonNextPage (inactif)", screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void HistoryListsTheRequestsShowsTheirDetailAndCancelsTheAwaitingOne()
        {
            using (var phone = new Phone(AddAwaitingRequestOnM0010))
            {
                var host = phone.Host;
                // OpenHistory returns the history screen that the row checks below read.
                string screen = OpenHistory(phone);

                // Line returns the first text line containing the given request number.
                string awaiting = Line(screen, "DI-2024-0020"), inProgress = Line(screen, "DI-2024-0012"), closed = Line(screen, "DI-2024-0007");
                // Rows must appear as awaiting, then in progress, then closed. The screen is the
                // failure message.
                Assert.True(screen.IndexOf(awaiting) < screen.IndexOf(inProgress) && screen.IndexOf(inProgress) < screen.IndexOf(closed), screen);
                // The expected date is formatted through the resource string and must show no time
                // part.
                Assert.Contains(string.Format(AppResources.INTERVENTION_REQUEST_EXPEDITION_DATE, DateTime.Today.AddDays(7)), awaiting);
                Assert.DoesNotContain("00:00", awaiting);
                Assert.Contains("md-close", awaiting);
                // Only the awaiting row may offer cancellation (md-close) or dispatch
                // (md-local-shipping).
                Assert.DoesNotContain("md-close", inProgress + closed);
                Assert.DoesNotContain("md-local-shipping", inProgress + closed);

                // Tapping a request number opens its detail listing its instruments, and
                // COMMON_CLOSE dismisses it before the next one is opened.
                screen = host.Tap("DI-2024-0007");
                Assert.Contains("Ligne Manomètre | M0005", screen);
                Assert.Contains("Ligne Pied à coulisse | M0003", screen);
                host.Tap(AppResources.COMMON_CLOSE);
                screen = host.Tap("DI-2024-0012");
                Assert.Contains("Ligne Thermomètre | M0006", screen);
                host.Tap(AppResources.COMMON_CLOSE);

                // md-close exists only on the awaiting row, so this tap cancels that request.
                screen = host.Tap("md-close");
                Assert.Contains(string.Format(AppResources.MANAGE_INTERVENTION_REQUEST_CONFIRM_DELETE, "DI-2024-0020"), screen);
                screen = host.Tap(AppResources.VALIDATE);

                Assert.DoesNotContain("DI-2024-0020", screen);
                Assert.Contains("DI-2024-0012", screen);
                // Cancelling deletes request 903 on the server and frees M0010 both on the server
                // and in the local table.
                Assert.DoesNotContain(phone.Server.Requests, r => (int)r["interventionRequestID"] == 903);
                Assert.False((bool)Instrument(phone, "M0010")["encoursBool"]);
                Assert.Equal(0, LocalEncours(phone, "M0010"));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void AfterACancelTheNextPageShowsEachRemainingRequestOnce()
        {
            // Twenty requests of two days ago follow the awaiting one, then the two of 2024: three
            // pages of ten, the next one loaded as the last row shown is read.
            using (var phone = new Phone(seed =>
            {
                // The awaiting request is created an hour ago, so it lists first.
                AddAwaitingRequestOnM0010(seed);
                for (int i = 0; i < 20; i++)
                {
                    // Ids 910 to 929, numbers told apart by a two-digit suffix from 00 to 19, all
                    // closed and expected yesterday.
                    JObject request = Request(910 + i, "DI-2025-01" + i.ToString("00"), "M0003", "closed", DateTime.Today.AddDays(-1));
                    // Creation times two days ago, each one minute earlier than the last, keep the
                    // twenty after the awaiting request in a fixed order.
                    request["creationDate"] = DateTime.UtcNow.AddDays(-2).AddMinutes(-i).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                    ((JArray)seed["interventionRequests"]).Add(request);
                }
            }))
            {
                var host = phone.Host;
                OpenHistory(phone);
                host.Tap("md-close");
                host.Tap(AppResources.VALIDATE);

                string screen = host.Screen();
                // Every request number on the screen is collected, wherever it appears.
                string[] shown = Regex.Matches(screen, @"DI-\d{4}-\d{4}").Select(m => m.Value).ToArray();
                // 1 awaiting + 20 added + the 2 default requests = 23. Minus the cancelled one, 22
                // must remain.
                Assert.Equal(22, shown.Length);
                // Equal to its Distinct means no number repeats: reloading after the cancel must
                // not show a row twice.
                Assert.Equal(shown.Distinct(), shown);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void DateFilterShowsThatDaysRequestsAndItsResetOrAReloadShowsEachRequestOnce()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                OpenHistory(phone);

                string screen = host.Tap(AppResources.OPEN_DATEPICKER);
                // A day is picked on which only the closed default request was created, so the
                // in-progress one is hidden.
                screen = host.Pick(Number(screen, "Date "), "12/03/2024");
                Assert.Contains(AppResources.LABEL_SELECTED_DATE, screen);
                Assert.Contains("DI-2024-0007", screen);
                Assert.DoesNotContain("DI-2024-0012", screen);

                // md-highlight-off resets the filter. Each default request must then show exactly
                // once, not duplicated by the reload.
                screen = host.Tap("md-highlight-off");
                Assert.DoesNotContain(AppResources.LABEL_SELECTED_DATE, screen);
                Assert.Single(Regex.Matches(screen, "DI-2024-0007"));
                Assert.Single(Regex.Matches(screen, "DI-2024-0012"));

                // Back from an instrument card the list is loaded again, without the filter.
                host.Tap(AppResources.OPEN_DATEPICKER);
                // Another day is picked, one that hides the closed request, so the reload below
                // can be told apart.
                screen = host.Pick(Number(host.Screen(), "Date "), "06/05/2024");
                Assert.DoesNotContain("DI-2024-0007", screen);
                host.Tap("DI-2024-0012");
                host.Tap("Thermomètre");
                // Back from the instrument card reloads the list without the date filter, so the
                // closed request is back.
                screen = host.Back();
                Assert.DoesNotContain(AppResources.LABEL_SELECTED_DATE, screen);
                Assert.Contains("DI-2024-0007", screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void DispatchingTodayPutsTheRequestInProgressAndSavesItsPdf()
        {
            using (var phone = new Phone(AddAwaitingRequestOnM0010))
            {
                var host = phone.Host;
                OpenHistory(phone);

                // md-local-shipping is offered only on the awaiting row, so this dispatches
                // request 903.
                string screen = host.Tap("md-local-shipping");
                Assert.Contains(AppResources.INTERVENTION_REQUEST_CONFIRM_UPDATE, screen);
                screen = host.Tap(AppResources.VALIDATE);
                Assert.Contains(AppResources.INTERVENTION_REQUEST_UPDATE_EXPEDITION_SUCCEED_MESSAGE, screen);
                // The first VALIDATE confirms the dispatch, and this one dismisses the success
                // message.
                screen = host.Tap(AppResources.VALIDATE);

                string line = Line(screen, "DI-2024-0020");
                // Dispatching today moves the expected date to today and removes both dispatch and
                // cancel from the row.
                Assert.Contains(string.Format(AppResources.INTERVENTION_REQUEST_EXPEDITION_DATE, DateTime.Today), line);
                Assert.DoesNotContain("md-local-shipping", line);
                Assert.DoesNotContain("md-close", line);
                JObject request = phone.Server.Requests.Single(r => (int)r["interventionRequestID"] == 903);
                Assert.Equal("in_progress", (string)request["status"]);
                // The server stores today at midnight and sets the instrument's state to the
                // awaiting-handling text.
                Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd'T'00:00:00"), (string)request["expectedDate"]);
                Assert.Equal("En attente de prise en charge", (string)Instrument(phone, "M0010")["etat"]);
                AssertPdfSaved(phone, "DI-2024-0020");
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>Logs in and opens the basket from its Home tile.</summary>
        static void OpenBasket(Phone phone)
        {
            phone.LogIn();
            // The Home tile shows the title in upper case, so the tap text is upper-cased to match
            // it.
            phone.Host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE.ToUpper());
        }

        /// <summary>Connects the paired reader from the basket's scan buttons.</summary>
        static void ConnectReader(Host host)
        {
            host.Tap("md-add");
            host.Tap("douchette.png");
            host.Tap("Lecteur Bluetooth");
        }

        static string OpenHistory(Phone phone)
        {
            OpenBasket(phone);
            // The history screen is returned so callers can read its rows at once.
            return phone.Host.Tap(AppResources.MANAGE_INTERVENTION_REQUEST_TITLE);
        }

        /// <summary>Fills the Prestation page with the external provider ACME and goes on to the Expedition page.</summary>
        static void FillPrestation(Host host, string screen)
        {
            // The three list picks use element numbers from the Prestation screen passed in.
            host.Pick(Number(screen, "Liste " + AppResources.LABEL_INTERVENTION_NATURE), "Étalonnage");
            host.Pick(Number(screen, "Liste " + AppResources.LABEL_INTERVENTION_RECIPIENT_LOCATION_REQUIRED), "En atelier");
            host.Pick(Number(screen, "Liste " + AppResources.LABEL_INTERVENTION_RECIPIENT_TYPE_REQUIRED), "Prestataire externe");
            // The recipient field is looked up on a fresh screen read after the three picks;
            // tapping it opens the provider list.
            host.Tap(Number(host.Screen(), "Champ " + AppResources.LABEL_INTERVENTION_RECIPIENT_REQUIRED).ToString());
            host.Tap("ACME Étalonnage");
            screen = host.Tap(AppResources.VALIDATE);
            // The transport field is found on the screen returned by VALIDATE after the provider
            // is chosen.
            host.Pick(Number(screen, "Liste " + AppResources.LABEL_INTERVENTION_TRANSPORT_MODE_REQUIRED), "Par le prestataire");
            Assert.StartsWith("== " + AppResources.PAGE_NAME_INTERVENTION_EXPEDITION + " ==", host.Tap("ButtonNextPage"));
        }

        /// <summary>The number of the first element whose line, after its number, starts with the text given.</summary>
        static int Number(string screen, string start)
        {
            // Multiline makes ^ and $ match per line. Group 1 is the number and group 2 the label,
            // compared ordinally. The first match wins: "  [7] Date d'expédition" with start "Date
            // " gives 7.
            Match element = Regex.Matches(screen, @"^\s*\[(\d+)\] (.*)$", RegexOptions.Multiline)
                .FirstOrDefault(m => m.Groups[2].Value.StartsWith(start, StringComparison.Ordinal));
            // On failure the whole screen is printed, to show which labels were there.
            Assert.True(element != null, "« " + start + " » is not on the screen:\n" + screen);
            return int.Parse(element.Groups[1].Value);
        }

        static string Line(string screen, string text)
        {
            // First throws when no line holds the text, failing the test.
            return screen.Split('\n').First(l => l.Contains(text));
        }

        static JObject Instrument(Phone phone, string marquage)
        {
            // Single fails if the marking is missing or appears twice in the server's list.
            return phone.Server.Instruments.Single(i => (string)i["marquage"] == marquage);
        }

        static int LocalEncours(Phone phone, string marquage)
        {
            using (var database = phone.Database())
            {
                // The marking is bound as a parameter to the ? placeholder.
                return database.ExecuteScalar<int>("SELECT Encours FROM Instrument WHERE Marquage = ?", marquage);
            }
        }

        static void AssertPdfSaved(Phone phone, string requestNumber)
        {
            string[] files = Directory.GetFiles(phone.DataFolder, "*.pdf", SearchOption.AllDirectories);
            // A file counts if it begins with %PDF and, read as Latin-1, contains the request
            // number anywhere in it.
            Assert.Contains(files, f => File.ReadAllText(f).StartsWith("%PDF") && File.ReadAllText(f, System.Text.Encoding.Latin1).Contains(requestNumber));
        }

        /// <summary>A request of jdupont on M0010, still awaiting its dispatch in a week.</summary>
        static void AddAwaitingRequestOnM0010(JObject seed)
        {
            ((JArray)seed["interventionRequests"]).Add(Request(903, "DI-2024-0020", "M0010", "awaiting_dispatch", DateTime.Today.AddDays(7)));
            // The instrument is flagged in intervention too, so the server's state agrees with its
            // open request.
            seed["instruments"].Single(i => (string)i["marquage"] == "M0010")["encoursBool"] = true;
        }

        static JObject Request(int id, string number, string marquage, string status, DateTime expected)
        {
            // Creation one hour ago (UTC) and expected date at midnight match the string formats
            // the server stores; _states maps the marking to its instrument state.
            return new JObject
            {
                ["interventionRequestID"] = id, ["interventionRequestNumber"] = number, ["supplier"] = "ACME Étalonnage",
                ["creationDate"] = DateTime.UtcNow.AddHours(-1).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), ["interventionType"] = "Étalonnage",
                ["localization"] = "En atelier", ["expectedDate"] = expected.ToString("yyyy-MM-dd'T'00:00:00"), ["remark"] = "",
                ["applicant"] = "Jean DUPONT", ["beneficiary"] = "", ["carrier"] = "Par le prestataire", ["instruments"] = new JArray(marquage),
                ["status"] = status, ["_login"] = "jdupont", ["_states"] = new JObject { [marquage] = "Utilisable" }
            };
        }
    }
}
