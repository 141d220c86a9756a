/*
 * Runs the feedback page through the host. With two earlier feedbacks seeded on the server, the
 * page lists them newest first. An empty submission is refused and never reaches the server. Typed
 * text is trimmed, sent, cleared from the field and added at the top of the list. Offline, nothing
 * is loaded or sent and the typed text stays. Messages reads the rendered list back in its
 * displayed order.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>The feedback page (menu): the user's earlier feedbacks loaded, a new one sent.</summary>
    public class FeedbackJobTests
    {
        [Fact]
        public void EarlierFeedbacksAreLoadedAndANewOneIsSentButNotAnEmptyOne()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                // The server's Feedbacks list is shared with its request handling, so it is seeded
                // under its Gate lock.
                lock (phone.Server.Gate)
                {
                    phone.Server.Feedbacks.Add(new JObject { ["id"] = 1, ["message"] = "Le filtre par site est pratique", ["date"] = "2024-04-02T10:00:00.000Z", ["_login"] = "jdupont" });
                    phone.Server.Feedbacks.Add(new JObject { ["id"] = 2, ["message"] = "Les favoris manquent", ["date"] = "2024-05-10T09:30:00.000Z", ["_login"] = "jdupont" });
                }
                host.Tap("Menu");
                string screen = host.Tap(AppResources.PAGE_NAME_FEEDBACK);
                Assert.Contains(AppResources.FEEDBACK_FORM_HEADER, screen);
                // The seed adds the April feedback before the May one, yet May comes first on
                // screen, so the page orders the list by date, newest first.
                Assert.Equal(new[] { "Les favoris manquent", "Le filtre par site est pratique" }, Messages(screen));

                screen = host.Tap(AppResources.FEEDBACK_FORM_BUTTON);
                Assert.Contains(AppResources.EMPTY_FEEDBACK, screen);
                // The server still holds only the two seeded feedbacks, so the empty message was
                // refused before any request was made.
                Assert.Equal(2, phone.Server.Feedbacks.Count);

                // Field 3 is the feedback entry. The leading and trailing spaces check that the
                // server receives the message trimmed.
                host.Type(3, "  Le scan est lent le matin ");
                screen = host.Tap(AppResources.FEEDBACK_FORM_BUTTON);

                Assert.Contains(AppResources.FEEDBACK_SUCCESS, screen);
                // After a success, the field's label is followed directly by a line break, meaning
                // the entry was emptied. The \r characters are removed so the check holds with
                // either line ending.
                Assert.Contains("Champ " + AppResources.FEEDBACK_PLACEHOLDER + " : \n", screen.Replace("\r", ""));
                Assert.Equal("Le scan est lent le matin", (string)phone.Server.Feedbacks.Last()["message"]);
                Assert.Equal(new[] { "Le scan est lent le matin", "Les favoris manquent", "Le filtre par site est pratique" }, Messages(screen));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void OfflineNothingIsLoadedAndSendingIsRefused()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap("Menu");

                string screen;
                // Inside Phone.Offline both the page's load and its send happen without a network.
                // The list stays empty and the typed text is kept on screen next to the
                // connect-to-network message.
                using (Phone.Offline())
                {
                    host.Tap(AppResources.PAGE_NAME_FEEDBACK);
                    host.Type(3, "Le scan est lent le matin");
                    screen = host.Tap(AppResources.FEEDBACK_FORM_BUTTON);
                }

                Assert.Contains(AppResources.CONNECT_TO_NETWORK, screen);
                Assert.Contains("Le scan est lent le matin", screen);
                Assert.Empty(phone.Server.Feedbacks);
                Assert.Empty(Messages(screen));
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>The messages of the feedbacks listed on the screen, in the list's order (a row: date | message).</summary>
        static string[] Messages(string screen)
        {
            // Each row looks like "] Ligne dd/MM/yyyy hh:mm | message". The lazy group captures up
            // to the line end, and the optional \r with Multiline lets $ match before a CRLF. Rows
            // that do not have this shape are ignored, so other screen lines never leak into the
            // result.
            return Regex.Matches(screen, @"\] Ligne \d\d/\d\d/\d{4} \d\d:\d\d \| (.*?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
        }
    }
}
