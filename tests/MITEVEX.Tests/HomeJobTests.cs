/*
 * Walks the home page, the menu, the profile and the network badge through the host, comparing
 * each screen's first line with a title built from resource names. One test checks that tiles and
 * menu items open their pages. Another checks that a user without the intervention right stays on
 * home. A third checks that the profile lists the user's details and roles, and still lists each
 * role once after a forced new login. The last checks that the badge tells apart a running server,
 * a stopped one and no network. Lines strips row numbers so screen texts compare directly.
 */
using System;
using System.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// J8 network badge, J9 home and menu, J10 profile.
    /// </summary>
    public class HomeJobTests
    {
        /// <summary>
        /// Every page screen begins with its title framed by "== ", so StartsWith on Title
        /// identifies the page shown.
        /// </summary>
        static string Title(string page) => "== " + page + " ==";

        [Fact]
        public void The_home_tiles_and_the_menu_items_open_their_pages()
        {
            using var phone = new Phone();
            var host = phone.Host;
            Assert.StartsWith(Title(AppResources.PAGE_HOME), phone.LogIn());

            // Home tiles show their labels in upper case, so each tap uses the upper-cased
            // resource text.
            Assert.StartsWith(Title(AppResources.PAGE_NAME_INSTRUMENTS), host.Tap(AppResources.PAGE_NAME_INSTRUMENTS.ToUpper()));
            // Back at the root of a section leads home.
            Assert.StartsWith(Title(AppResources.PAGE_HOME), host.Back());
            Assert.StartsWith(Title(AppResources.PAGE_NAME_INVENTORY_INTERVENTION), host.Tap(AppResources.PAGE_NAME_INVENTORY_INTERVENTION.ToUpper()));
            host.Back();
            // The intervention tile is labelled with the preferences title but opens the
            // intervention basket page.
            Assert.StartsWith(Title(AppResources.PAGE_NAME_INTERVENTION_BASKET), host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE.ToUpper()));
            host.Back();
            // The historic tile opens the all-scans page.
            Assert.StartsWith(Title(AppResources.PAGE_NAME_ALL_SCANS), host.Tap(AppResources.PAGE_NAME_HISTORIC.ToUpper()));

            host.Tap("Menu");
            Assert.StartsWith(Title(AppResources.PAGE_NAME_SETTINGS), host.Tap(AppResources.PAGE_NAME_SETTINGS));
            host.Tap("Menu");
            Assert.StartsWith(Title(AppResources.PAGE_NAME_FEEDBACK), host.Tap(AppResources.PAGE_NAME_FEEDBACK));
            host.Tap("Menu");
            Assert.StartsWith(Title(AppResources.PAGE_HOME), host.Tap(AppResources.PAGE_HOME));
            Assert.Empty(host.Crashes);
        }

        [Fact]
        public void Without_the_intervention_right_the_inventory_and_intervention_tiles_do_not_open()
        {
            using var phone = new Phone();
            phone.LogIn("mmartin", "martin123");

            // For a user lacking the intervention right, tapping either tile leaves home on
            // screen. The "(pas d'élément" check makes sure no empty list page was drawn instead.
            foreach (var tile in new[] { AppResources.PAGE_NAME_INVENTORY_INTERVENTION, AppResources.PREFERENCES_INTERVENTION_TITLE })
            {
                string screen = phone.Host.Tap(tile.ToUpper());
                Assert.StartsWith(Title(AppResources.PAGE_HOME), screen);
                Assert.DoesNotContain("(pas d'élément", screen);
            }
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void The_profile_shows_the_users_details_and_roles()
        {
            // Access tokens lasting one second let the session expire during the second half of
            // the test.
            using var phone = new Phone(seed => seed["settings"]["accessTokenSeconds"] = 1);
            phone.LogIn();
            phone.Host.Tap("Menu");

            string screen = phone.Host.Tap("md-account-circle");

            Assert.StartsWith(Title(AppResources.PAGE_NAME_PROFILE), screen);
            var user = phone.Server.User("jdupont");
            var lines = Lines(screen);
            foreach (var key in new[] { "firstName", "lastName", "profile", "emailAddress", "address", "login", "workPhone", "mobilePhone",
                "organizationalUnitUser", "geographicalUnitUser", "financialUnitUser" })
            {
                // Each detail of the server's user must appear as a whole screen line, which Lines
                // makes possible by removing the row numbers.
                Assert.Contains((string)user[key], lines);
            }
            var role = user["roles"][0];
            // The five lines after the complementary-roles label are, in order, a bullet, the
            // role's value and its organisational, geographical and financial units.
            int roles = Array.IndexOf(lines, AppResources.LABEL_USER_COMPLEMENTARY_ROLES);
            Assert.Equal(new[] { "‣", (string)role["value"], (string)role["organizationalUnit"], (string)role["geographicalUnit"], (string)role["financialUnit"] },
                lines.Skip(roles + 1).Take(5));

            // Shown again once the login asked by a session the server no longer knows is done:
            // each role once.
            phone.StartServer();
            // The restarted server knows no session, and after 1.1 s the one-second access token
            // has expired. The sync therefore cannot refresh and asks for a login; the password
            // goes into field 2 and md-done confirms it.
            System.Threading.Thread.Sleep(1100);
            phone.Host.Tap("Menu");
            phone.Host.Tap(AppResources.MENU_ITEM_SYNC);
            phone.Host.Type(2, "dupont123");
            phone.Host.Tap("md-done");
            // Closing the menu reveals the profile again. Assert.Single checks that reloading the
            // user did not duplicate its role.
            screen = phone.Host.Tap("Fermer le menu");
            Assert.StartsWith(Title(AppResources.PAGE_NAME_PROFILE), screen);
            Assert.Single(Lines(screen), (string)role["value"]);
            Assert.Empty(phone.Host.Crashes);
        }

        [Fact]
        public void The_menu_badge_shows_online_server_unreachable_and_offline()
        {
            using var phone = new Phone();
            phone.LogIn();
            Assert.Contains(AppResources.NETWORK_STATUS_ONLINE_SHORT, phone.Host.Tap("Menu"));

            phone.StopServer();
            // Clears the remembered check so that the server's state is tested again at the next
            // call that needs it.
            Phone.ForgetLastServerCheck();
            // The status is checked when the app needs the server: here, a synchronisation.
            string screen = phone.Host.Tap(AppResources.MENU_ITEM_SYNC);
            Assert.Contains(AppResources.NETWORK_STATUS_WEBSERVICE_OFFLINE_SHORT, screen);
            Assert.Contains(AppResources.NETWORK_IS_NOT_AVAILABLE, screen);

            using (Phone.Offline())
            {
                // With no network and the server still stopped, the badge shows offline and not
                // server-unreachable, so the missing network takes precedence.
                screen = phone.Host.Tap(AppResources.MENU_ITEM_SYNC);
                Assert.Contains(AppResources.NETWORK_STATUS_OFFLINE_SHORT, screen);
                Assert.DoesNotContain(AppResources.NETWORK_STATUS_WEBSERVICE_OFFLINE_SHORT, screen);
                Assert.Empty(phone.Host.Crashes);
            }
        }

        /// <summary>The texts shown, without their numbers.</summary>
        static string[] Lines(string screen) =>
            System.Text.RegularExpressions.Regex.Replace(screen, @"^\[\d+\] ", "", System.Text.RegularExpressions.RegexOptions.Multiline)
                .Split(Environment.NewLine);
    }
}
