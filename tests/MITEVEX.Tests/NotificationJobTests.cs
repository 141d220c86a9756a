/*
 * Drives the app through its host as jdupont to check the Home notification list against the
 * server and the phone's database. The first test deletes one notification with its row's clear
 * button, then deletes all of them through the confirmation popup, while online. The second test
 * clears all in airplane mode and then synchronises. Each test owns a Phone, which starts the
 * server and the app on a fresh data folder and tears both down when disposed. Mine reads the
 * server's store under its Gate lock and Local reads the SQLite table, so each step is checked on
 * both sides.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The notifications of changed instruments (Home banner): listed, deleted one by one or all
    /// at once, the server's notifications following.
    /// </summary>
    public class NotificationJobTests
    {
        [Fact]
        public void NotificationsAreListedThenDeletedOneAndAllOnTheServerToo()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();

                string screen = host.Tap(string.Format(AppResources.NOTIFICATION_NUMBER, 2));
                Assert.Contains(string.Format(AppResources.NOTIFICATION_NUMBER, 2), screen);
                Assert.Contains("M0001 | Dormant -> Utilisable", screen);
                Assert.Contains("M0002 | 31/08/2024 00:00 -> 2024-09-30", screen);

                // Screens.After returns the first element starting with md-clear below the line
                // holding M0001, so M0001's clear button is tapped and not M0002's.
                screen = host.Tap(Screens.After(screen, "M0001", "md-clear"));
                Assert.Contains(string.Format(AppResources.NOTIFICATION_NUMBER, 1), screen);
                Assert.DoesNotContain("M0001", screen);
                // Online, one deletion reaches the server at once: only id 2 is left for jdupont,
                // and only M0002 stays locally with IsDeleted = 0.
                Assert.Equal(new[] { 2 }, Mine(phone));
                Assert.Equal(new[] { "M0002" }, Local(phone));

                screen = host.Tap(AppResources.CLEAR_ALL);
                Assert.Contains(AppResources.POPUP_MESSAGE_CLEAR_ALL, screen);
                screen = host.Tap("ConfirmationPopup_Validate");
                Assert.Contains(string.Format(AppResources.NOTIFICATION_NUMBER, 0), screen);
                Assert.Empty(Mine(phone));
                Assert.Empty(Local(phone));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void OfflineTheDeletionWaitsForTheNextSynchronisationWhichAlsoBringsTheNewNotifications()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(string.Format(AppResources.NOTIFICATION_NUMBER, 2));

                string screen;
                using (Phone.Offline())
                {
                    host.Tap(AppResources.CLEAR_ALL);
                    screen = host.Tap("ConfirmationPopup_Validate");
                }

                Assert.Contains(string.Format(AppResources.NOTIFICATION_NUMBER, 0), screen);
                // Offline, the screen already shows 0 but the server still holds ids 1 and 2. The
                // phone keeps both rows, marked IsDeleted = 1, for the next synchronisation.
                Assert.Equal(new[] { 1, 2 }, Mine(phone));
                using (var database = phone.Database())
                {
                    Assert.Equal(2, database.ExecuteScalar<int>("SELECT count(*) FROM InstrumentNotifications WHERE IsDeleted = 1"));
                }

                // Meanwhile the server has a new change to tell.
                lock (phone.Server.Gate)
                {
                    phone.Server.Notifications.Add(new JObject
                    {
                        ["id"] = 3, ["marquage"] = "M0005", ["userLogin"] = "jdupont", ["created_at"] = "2024-06-01T09:00:00Z",
                        ["field"] = "etat", ["old_value"] = "Dormant"
                    });
                }
                host.Tap("Menu");
                // The synchronisation first removes 1 and 2 from the server, then brings id 3:
                // afterwards the server holds only 3 and the only row kept locally is M0005.
                host.Tap(AppResources.MENU_ITEM_SYNC);

                Assert.Equal(new[] { 3 }, Mine(phone));
                Assert.Equal(new[] { "M0005" }, Local(phone));
                host.Tap(AppResources.PAGE_HOME);
                screen = host.Tap(string.Format(AppResources.NOTIFICATION_NUMBER, 1));
                Assert.Contains("M0005 | Dormant -> Utilisable", screen);
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>The ids of the server's notifications for jdupont.</summary>
        static int[] Mine(Phone phone)
        {
            lock (phone.Server.Gate)
            {
                // The result is filtered to jdupont and sorted by id, so the arrays compare in a
                // fixed order whatever order the store keeps.
                return phone.Server.Notifications.Where(n => (string)n["userLogin"] == "jdupont").Select(n => (int)n["id"]).OrderBy(i => i).ToArray();
            }
        }

        /// <summary>The instruments of the notifications the phone keeps (deleted ones aside).</summary>
        static string[] Local(Phone phone)
        {
            using (var database = phone.Database())
            {
                // Rows marked IsDeleted = 1 are waiting to be sent, so they are left out. Each
                // call opens its own connection and disposes it.
                return database.QueryScalars<string>("SELECT Marquage FROM InstrumentNotifications WHERE IsDeleted = 0 ORDER BY Marquage").ToArray();
            }
        }
    }
}
