/*
 * Runs the instrument jobs through the host against the seed data. It covers the paged My
 * instruments list and its followed-only filter, the card's three tabs, and changing location and
 * user both online and offline. It also covers a base-rights user who cannot change anything, and
 * following or unfollowing from the list or the card. Online changes are checked on the server and
 * in the local database together. Offline ones are checked as italics on screen and a queued
 * InstrumentsUpdate row, then again after Synchronize. Modify, Synchronize, Row, Bell and
 * LocalFavourites hold the repeated steps and lookups.
 */
using System;
using System.Linq;
using MITEVEX.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;
using static MITEVEX.Tests.Screens;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The instrument jobs, run through the host as a user does: My instruments (J11), the
    /// instrument card (J13), changing location and user (J14) and following an instrument (J15).
    /// jdupont's perimeter is LYON: nine seed instruments (M0007 is in PARIS), M0001 and M0002 followed.
    /// </summary>
    public class InstrumentJobTests
    {
        /// <summary>
        /// The icon keys printed for the follow state. A list row ends with "| " and one of them,
        /// and the card shows one of them as a link.
        /// </summary>
        const string Followed = FavoritableListViewModel.FavoriteIconKey;
        const string NotFollowed = FavoritableListViewModel.NotFavoriteIconKey;

        [Fact]
        public void MyInstrumentsShowsTheUsersInstrumentsTenAtATimeAndTheFollowedOnesOnly()
        {
            // two more LYON instruments than the seed's nine: more than a page of ten
            using (var phone = new Phone(seed =>
            {
                var instruments = (JArray)seed["instruments"];
                // The copies come from M0008, one of the user's LYON instruments, so they fall
                // inside the user's perimeter.
                var model = instruments.Children<JObject>().Single(i => (string)i["marquage"] == "M0008");
                foreach (string marquage in new[] { "M0011", "M0012" })
                {
                    var instrument = (JObject)model.DeepClone();
                    // The id is taken from the array length after each Add, so the two copies get
                    // consecutive ids past the last seed entry. With N instruments they get N+1
                    // and N+2.
                    instrument["id"] = instruments.Count + 1;
                    instrument["marquage"] = marquage;
                    instruments.Add(instrument);
                }
            }))
            {
                var host = phone.Host;
                phone.LogIn();

                string screen = host.Tap(MyInstruments);
                Assert.StartsWith("== " + AppResources.PAGE_NAME_INSTRUMENTS + " ==", screen);
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 11), screen);
                // The header counts all eleven instruments, but only the first page of ten rows is
                // drawn at first.
                Assert.Equal(10, Rows(screen).Length);
                Assert.DoesNotContain("M0007", screen);
                // Row checks the end of the row: M0001 is seeded as followed and M0003 is not.
                Assert.EndsWith("| " + Followed, Row(screen, "M0001"));
                Assert.EndsWith("| " + NotFollowed, Row(screen, "M0003"));

                // the last row has come into view: the next page follows it
                host.WaitIdle();
                screen = host.Screen();
                Assert.Equal(11, Rows(screen).Length);
                // The second page holds the one remaining instrument, M0012, which ends the list.
                Assert.Contains("M0012", Rows(screen).Last());

                host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE);
                // Tapping the switch in its OFF state turns the followed-only criterion on. Only
                // the two seeded followed instruments remain.
                host.Tap("Instruments suivis (OFF)");
                screen = host.Tap("Valider les filtres");
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 2), screen);
                Assert.Equal(new[] { "M0001", "M0002" }, Rows(screen).Select(Marquage));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void InstrumentCardShowsItsThreeTabsAndAChangeNotYetSentInItalics()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);

                // Tapping a row's marquage opens that instrument's card on its first tab. The two
                // checks there read values from that tab.
                string screen = host.Tap("M0001");
                Assert.StartsWith("== " + AppResources.PAGE_NAME_INSTRUMENT_CARD + " ==", screen);
                Assert.Contains("] FL87-1001", screen);
                Assert.Contains("] A-0001", screen);
                screen = host.Tap(AppResources.LABEL_INSTRUMENT_METROLOGIE);
                Assert.Contains("] Conforme", screen);
                Assert.Contains("] 01/06/2030", screen);
                screen = host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);
                // Ending the check with a line break makes sure the value stands alone, with no
                // "(italique)" marker after it.
                Assert.Contains("] B12" + Environment.NewLine, screen);
                Assert.Contains("] DUPONT Jean" + Environment.NewLine, screen);

                using (Phone.Offline())
                {
                    // Offline, Modify keeps the new location locally. Reopened from the list, the
                    // card shows it in italics, while the unchanged user is shown normally.
                    Modify(host, "DUPONT Jean", "B99");
                    host.Back();
                    host.Tap("M0001");
                    screen = host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);
                    Assert.Contains("] B99 (italique)", screen);
                    Assert.Contains("] DUPONT Jean" + Environment.NewLine, screen);

                    // Of two changes not yet sent, the last one shows.
                    Modify(host, "DUPONT Jean", "B77");
                    host.Back();
                    host.Tap("M0001");
                    screen = host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);
                }
                // Checked after leaving the Offline block: the second pending change, B77, is the
                // one shown.
                Assert.Contains("] B77 (italique)", screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void ChangingLocationAndUserOnlineChangesTheServersInstrument()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                host.Tap("M0001");
                host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);

                // Online, the change goes straight to the server. The screen shows the success
                // message and the new values in plain text.
                string screen = Modify(host, "MARTIN Marie", "B99");

                Assert.Contains("> " + AppResources.UPDATE_SUCCEED, screen);
                Assert.Contains("] B99" + Environment.NewLine, screen);
                Assert.Contains("] MARTIN Marie" + Environment.NewLine, screen);
                var instrument = phone.Server.ByMarquage("M0001");
                Assert.Equal("B99", (string)instrument["localisation"]);
                Assert.Equal("MARTIN Marie", (string)instrument["utilisateur"]);
                using (var database = phone.Database())
                {
                    Assert.Equal("B99", database.ExecuteScalar<string>("SELECT Localisation FROM Instrument WHERE Marquage = 'M0001'"));
                    // InstrumentsUpdate holds changes waiting to be sent. Zero rows means nothing
                    // was queued for this online change.
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentsUpdate"));
                }
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void ChangingLocationAndUserOfflineIsStoredAndPushedAtTheNextSync()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                host.Tap("M0001");
                host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);

                using (Phone.Offline())
                {
                    string screen = Modify(host, "MARTIN Marie", "B99");
                    Assert.Contains("> " + AppResources.LOCAL_DATABASE_MODIFICATION, screen);
                    Assert.Contains("] B99 (italique)", screen);
                }
                // Until the next sync, the server still has the seed location and one change waits
                // in the local queue.
                Assert.Equal("B12", (string)phone.Server.ByMarquage("M0001")["localisation"]);
                using (var database = phone.Database())
                {
                    Assert.Equal(1, database.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentsUpdate"));
                }

                // The sync sends the queued change, empties the queue and leaves B99 in plain text
                // on the card.
                string synced = Synchronize(host);

                Assert.Contains("] B99" + Environment.NewLine, synced);
                var instrument = phone.Server.ByMarquage("M0001");
                Assert.Equal("B99", (string)instrument["localisation"]);
                Assert.Equal("MARTIN Marie", (string)instrument["utilisateur"]);
                using (var database = phone.Database())
                {
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT COUNT(*) FROM InstrumentsUpdate"));
                    Assert.Equal("B99", database.ExecuteScalar<string>("SELECT Localisation FROM Instrument WHERE Marquage = 'M0001'"));
                }
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void AUserWithBaseRightsIsToldAndCannotChangeAnInstrument()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn("mmartin", "martin123");
                host.Tap(MyInstruments);

                // A user with base rights can open the card, but is warned as it opens.
                string screen = host.Tap("M0005");
                Assert.Contains("> " + AppResources.INSTRUMENT_UPDATE_UNAUTHORIZED, screen);
                screen = host.Tap(AppResources.LABEL_INSTRUMENT_ADMINISTRATION);

                Assert.Contains("] C07", screen);
                // No Modify bar is rendered on the Administration tab for this user.
                Assert.DoesNotContain("Barre " + AppResources.LABEL_INSTRUMENT_MODIFY, screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void FollowingAnInstrumentOnlineChangesTheServersFavourites()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                string screen = host.Tap(MyInstruments);

                // Bell gives the number of the bell under the row. Tapping it online follows the
                // instrument both on the server and locally.
                screen = host.Tap(Bell(screen, "M0003"));

                Assert.EndsWith("| " + Followed, Row(screen, "M0003"));
                // The server's favourites are sorted before comparing, while LocalFavourites
                // already returns them ordered.
                Assert.Equal(new[] { "M0001", "M0002", "M0003" }, phone.Server.Favorites("jdupont").OrderBy(m => m));
                Assert.Equal(new[] { "M0001", "M0002", "M0003" }, LocalFavourites(phone));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void FollowingAndUnfollowingOfflineAreReconciledAtTheNextSync()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                string screen = host.Tap(MyInstruments);

                using (Phone.Offline())
                {
                    // Each tap returns the new screen, whose bell numbers are read for the next
                    // tap. Offline, the list updates at once while the server keeps its seed
                    // favourites until the sync.
                    screen = host.Tap(Bell(screen, "M0003"));
                    screen = host.Tap(Bell(screen, "M0001"));
                }
                Assert.EndsWith("| " + NotFollowed, Row(screen, "M0001"));
                Assert.Equal(new[] { "M0001", "M0002" }, phone.Server.Favorites("jdupont").OrderBy(m => m));

                Synchronize(host);

                // After the sync, the server and the local table agree: M0003 was added and M0001
                // removed.
                Assert.Equal(new[] { "M0002", "M0003" }, phone.Server.Favorites("jdupont").OrderBy(m => m));
                Assert.Equal(new[] { "M0002", "M0003" }, LocalFavourites(phone));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void UnfollowingOnTheCardShowsOnTheListAndReachesTheServer()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                // a card opened and closed unchanged first: the next card's change is not its row's
                host.Tap("M0002");
                host.Back();
                string screen = host.Tap("M0001");
                Assert.Contains("Lien " + Followed + Environment.NewLine, screen);

                // Tapping the followed icon on the card unfollows the instrument. Back returns to
                // the list, where only M0001's row changes.
                screen = host.Tap(Followed);
                Assert.Contains("Lien " + NotFollowed + Environment.NewLine, screen);
                screen = host.Back();

                Assert.EndsWith("| " + NotFollowed, Row(screen, "M0001"));
                Assert.EndsWith("| " + Followed, Row(screen, "M0002"));
                // A single favourite remains, so no ordering is needed for this comparison.
                Assert.Equal(new[] { "M0002" }, phone.Server.Favorites("jdupont"));
                Assert.Equal(new[] { "M0002" }, LocalFavourites(phone));
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>On the card's Administration tab: Modify, then the new user and location, validated.</summary>
        static string Modify(AndroidHost.Host host, string user, string localisation)
        {
            // Fields 3 and 5 of the modify form take the user and the location. VALIDATE returns
            // the screen shown after saving.
            host.Tap(AppResources.LABEL_INSTRUMENT_MODIFY);
            host.Type(3, user);
            host.Type(5, localisation);
            return host.Tap(AppResources.VALIDATE);
        }

        /// <summary>The menu's Sync item, then the menu closed: the screen shown once the synchronisation has ended.</summary>
        static string Synchronize(AndroidHost.Host host)
        {
            host.Tap("Menu");
            host.Tap(AppResources.MENU_ITEM_SYNC);
            return host.Tap("Fermer le menu");
        }

        static string Row(string screen, string marquage)
        {
            // The marquage must be framed by "| " on both sides, so "M0001" does not match the
            // M0010 row. Single fails if the row is missing.
            return Rows(screen).Single(l => l.Contains("| " + marquage + " |"));
        }

        /// <summary>The number of the bell shown under the instrument's row.</summary>
        static string Bell(string screen, string marquage)
        {
            // Below returns the number of the first notifications link found after the row.
            return Below(screen, "| " + marquage + " |", "] Lien md-notifications");
        }

        static string[] LocalFavourites(Phone phone)
        {
            using (var database = phone.Database())
            {
                // Ordering by InstrumentId lets the arrays be compared element by element with the
                // expected lists.
                return database.QueryScalars<string>("SELECT InstrumentId FROM InstrumentUser WHERE Favorite = 1 ORDER BY InstrumentId").ToArray();
            }
        }
    }
}
