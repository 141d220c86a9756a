/*
 * Drives the app end to end through a Phone fixture. Host taps, types, goes back, sleeps and
 * resumes, and each call returns the whole screen as text whose first line names the page. The
 * tests then check that text, the static LoggedUser state, the fake server's collections and the
 * phone's local database. Every read of the server's lists is made while holding
 * phone.Server.Gate. The private helpers LogOut, ConfirmLogOut and TypePassword are shared by
 * several tests, and every test ends by asserting that the host recorded no crash.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MITEVEX.Helpers;
using MITEVEX.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static MITEVEX.Server.Store;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The session jobs through MainActivity and the host: log in (online, saved logins, offline),
    /// the login popups, the version check, log out, sleep and resume, the session's tokens.
    /// </summary>
    public class SessionJobTests
    {
        /// <summary>
        /// Page screens open with their title between "== " and " ==", so StartsWith on these two
        /// strings tells which page is shown. The logout question's title is framed with "-- "
        /// instead.
        /// </summary>
        const string LoginPage = "== Connexion ==";
        const string HomePage = "== Accueil ==";

        [Fact]
        public void LogInOnline_AnEmptyLoginAndAWrongPasswordAreRefused_TheRightOneGoesThroughTheSyncToHome()
        {
            using (var phone = new Phone())
            {
                // Back dismisses the notice shown over the login page at start, so the taps that
                // follow reach the login form.
                phone.Host.Back();

                // Both fields are still empty, and the error is the empty-field message formatted
                // with the login field's label.
                string screen = phone.Host.Tap("md-done");
                Assert.Contains(string.Format(AppResources.FORM_INPUT_ERROR_EMPTY, "Identifiant"), screen);

                // With no saved login listed yet, field 1 is the login and field 2 the password.
                // When a list shifts that number, TypePassword below reads it from the screen.
                phone.Host.Type(1, "jdupont");
                phone.Host.Type(2, "dupont");
                screen = phone.Host.Tap("md-done");
                Assert.StartsWith(LoginPage, screen);
                Assert.Contains(AppResources.LOGIN_FAILURE_WRONG_CREDENTIALS, screen);
                // After a refused login the password field is shown empty: its line ends right
                // after the label and the colon.
                Assert.Contains("Champ " + AppResources.PASSWORD + " : " + Environment.NewLine, screen);

                phone.Host.Type(2, "dupont123");
                screen = phone.Host.Tap("md-done");

                // A current version goes straight on: no version popup, the sync ends on Home.
                Assert.StartsWith(HomePage, screen);
                Assert.True(LoggedUser.IsLoggedOnline);
                // The server's lists are read only while holding Gate, here and in every later
                // server check of this class.
                lock (phone.Server.Gate)
                {
                    // Mine keeps the entries of the given login. The one successful login made
                    // exactly one server connection; the two refusals made none.
                    Assert.Single(phone.Server.Mine(phone.Server.Connections, "jdupont"));
                }
                using (var database = phone.Database())
                {
                    // The user is kept with the password's hash, for the next logins offline.
                    Assert.Equal(1, database.ExecuteScalar<int>("SELECT count(*) FROM User WHERE Login = 'jdupont' AND PwdHash <> ''"));
                    Assert.True(database.ExecuteScalar<int>("SELECT count(*) FROM Instrument") > 0, "the login's sync brought no instrument");
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void TheSavedLoginListOffersAnEarlierLoginAndDeletesIt()
        {
            using (var phone = new Phone())
            {
                // Logging in and out once leaves the user stored on the phone, and that stored
                // user feeds the saved-login list.
                phone.LogIn();
                LogOut(phone);

                // A first letter typed in the login field lists the matching saved logins, each
                // line ending with its delete icon.
                string screen = phone.Host.Type(1, "j");
                Assert.Contains("Ligne jdupont | md-close", screen);
                // Picking a saved login fills the login field and hides the list.
                screen = phone.Host.Tap("jdupont");
                Assert.Contains("Champ " + AppResources.INSTRUMENT_USER + " : jdupont" + Environment.NewLine, screen);
                Assert.DoesNotContain("Ligne jdupont", screen);

                // Field 2 is typed in between, then the login field again, so the list shows a
                // second time for its delete icon.
                phone.Host.Type(2, "x");
                screen = phone.Host.Type(1, "j");
                Assert.Contains("Ligne jdupont | md-close", screen);
                // The delete icon removes the saved login from the list and also from the local
                // User table, as checked below.
                screen = phone.Host.Tap("md-close");

                Assert.DoesNotContain("Ligne jdupont", screen);
                using (var database = phone.Database())
                {
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM User WHERE Login = 'jdupont'"));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void WithTheServerDown_TheStoredPasswordLogsInOffline_AWrongOneAndAnUnknownLoginAreRefused()
        {
            using (var phone = new Phone())
            {
                phone.LogIn();
                LogOut(phone);
                // With the server stopped, only a login stored by an earlier online login, checked
                // against its stored hash, can get through.
                phone.StopServer();
                // ForgetLastServerCheck is a static call on Phone, made after each change of the
                // server's state so that the next step does not go by an earlier check.
                Phone.ForgetLastServerCheck();

                // This login was never used on the phone, so offline it gets the not-found-offline
                // message rather than the wrong-credentials one.
                phone.Host.Type(1, "mmartin");
                // A saved login is now listed, which moves the password field's number, so
                // TypePassword reads that number from the screen.
                TypePassword(phone, "martin123");
                string screen = phone.Host.Tap("md-done");
                Assert.Contains(AppResources.LOGIN_FAILURE_USER_NOT_FOUND_OFFLINE, screen);

                phone.Host.Type(1, "jdupont");
                // A stored login with a wrong password is refused offline with the same message as
                // online.
                TypePassword(phone, "dupont");
                screen = phone.Host.Tap("md-done");
                Assert.StartsWith(LoginPage, screen);
                Assert.Contains(AppResources.LOGIN_FAILURE_WRONG_CREDENTIALS, screen);

                TypePassword(phone, "dupont123");
                screen = phone.Host.Tap("md-done");

                Assert.StartsWith(HomePage, screen);
                Assert.False(LoggedUser.IsLoggedOnline);
                using (var database = phone.Database())
                {
                    // The offline connection waits for a sync: no server id, marked as made offline.
                    Assert.Equal(1, database.ExecuteScalar<int>("SELECT count(*) FROM Connection WHERE DeconnectionHour IS NULL AND CreatedOffline = 1 AND ServerId = 0"));
                }

                // Back in the foreground with the server up again, still logged in offline: each
                // period of use is kept, ended, for the next sync.
                phone.StartServer();
                Phone.ForgetLastServerCheck();
                // Sleep ends the utilization opened by the login, Resume opens a second one and
                // the last Sleep ends it. That gives two ended rows, both marked as made offline
                // and without a server id, even though the server is up again.
                phone.Host.Sleep();
                phone.Host.Resume();
                phone.Host.Sleep();
                using (var database = phone.Database())
                {
                    Assert.Equal(2, database.ExecuteScalar<int>("SELECT count(*) FROM Utilization WHERE End IS NOT NULL AND CreatedOffline = 1 AND ServerId = 0"));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void ADeactivatedAccountIsRefused()
        {
            // The seed callback edits the server's seed JSON before the phone starts. Here it sets
            // a deactivation date on the user logged in below, so the credentials are right but
            // the account is refused.
            using (var phone = new Phone(seed => seed["users"].First(u => (string)u["login"] == "mmartin")["desactivationDate"] = "2020-01-01T00:00:00Z"))
            {
                // LogIn with arguments logs in with that login and password and returns the screen
                // it reached.
                string screen = phone.LogIn("mmartin", "martin123");

                Assert.StartsWith(LoginPage, screen);
                Assert.Contains(AppResources.LOGIN_FAILURE_DESACTIVATED_ACCOUNT, screen);
                Assert.False(LoggedUser.IsLogged);
                using (var database = phone.Database())
                {
                    // A refused account leaves no local Connection row.
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM Connection"));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void TheNewAppNoticeCloses_TheForgottenPasswordPopupOpensAndCloses()
        {
            using (var phone = new Phone())
            {
                // FirstScreen is the screen shown at start: the new-app notice over the login
                // page.
                Assert.Contains(AppResources.MESSAGE_NEW_REACT_APP, phone.FirstScreen);
                string screen = phone.Host.Tap(AppResources.COMMON_CLOSE);
                Assert.StartsWith(LoginPage, screen);

                screen = phone.Host.Tap(AppResources.LABEL_FORGOTTEN_PASSWORD);
                Assert.Contains(AppResources.TITLE_FORGOTTEN_PASSWORD, screen);
                Assert.Contains(AppResources.EMAIL_FORGOTTEN_PASSWORD, screen);

                screen = phone.Host.Tap(AppResources.COMMON_CLOSE);
                Assert.StartsWith(LoginPage, screen);
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void AnOutdatedVersionShowsTheVersionPopupWithTheNewVersion_ThenTheSyncGoesOn()
        {
            // The seed's minimum and latest versions make the app outdated. The popup names the
            // latest version, 2.1.0, not the minimum.
            using (var phone = new Phone(seed => seed["version"] = new JObject { ["minimum"] = "2.0.0", ["latest"] = "2.1.0" }))
            {
                string screen = phone.LogIn();

                Assert.Contains(AppResources.APP_VERSION_CHECKER_TITLE, screen);
                Assert.Contains(string.Format(AppResources.APP_VERSION_CHECKER_COMMON_MESSAGE, "2.1.0"), screen);
                Assert.Contains(AppResources.APP_VERSION_CHECKER_UPDATE, screen);

                // Closing the popup lets the login's sync go on, and it ends on Home.
                screen = phone.Host.Tap(AppResources.COMMON_CLOSE);
                Assert.StartsWith(HomePage, screen);
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void LogOutAsksForConfirmation_ThenShowsTheLoginPageAndEndsTheConnectionOnTheServer()
        {
            using (var phone = new Phone())
            {
                phone.LogIn();

                // Back on Home asks too; "no" stays.
                string screen = phone.Host.Back();
                Assert.Contains("-- " + AppResources.LOGOUT_TITLE + " --", screen);
                // Answer(false) says no, and the app stays on Home.
                screen = phone.Host.Answer(false);
                Assert.StartsWith(HomePage, screen);

                phone.Host.Tap("☰ Menu");
                screen = phone.Host.Tap("md-power-settings-new");
                Assert.Contains(AppResources.LOGOUT_CONFIRMATION, screen);
                // ConfirmLogOut says yes and waits for the login page, which shows only once the
                // logout's sync has ended.
                screen = ConfirmLogOut(phone);

                Assert.StartsWith(LoginPage, screen);
                Assert.False(LoggedUser.IsLogged);
                lock (phone.Server.Gate)
                {
                    JObject connection = phone.Server.Mine(phone.Server.Connections, "jdupont").Single();
                    // S, from the statically imported Store, reads a string property. The
                    // connection's end hour must be set, and every utilization of the user must be
                    // ended.
                    Assert.NotNull(S(connection, "deconnectionHour"));
                    Assert.All(phone.Server.Mine(phone.Server.Utilizations, "jdupont"), u => Assert.NotNull(S(u, "end")));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void SleepEndsTheUtilizationOnTheServer_ResumeStartsANewOne()
        {
            using (var phone = new Phone())
            {
                phone.LogIn();

                // Going to sleep ends, on the server, the single utilization that the login
                // opened.
                phone.Host.Sleep();
                lock (phone.Server.Gate)
                {
                    Assert.NotNull(S(phone.Server.Mine(phone.Server.Utilizations, "jdupont").Single(), "end"));
                }

                // Resume returns to Home and opens a second utilization on the server, listed
                // after the first one.
                string screen = phone.Host.Resume();
                Assert.StartsWith(HomePage, screen);
                int running;
                lock (phone.Server.Gate)
                {
                    var utilizations = phone.Server.Mine(phone.Server.Utilizations, "jdupont").ToList();
                    Assert.Equal(2, utilizations.Count);
                    Assert.Null(S(utilizations[1], "end"));
                    running = I(utilizations[1], "id");
                }
                using (var database = phone.Database())
                {
                    Assert.Equal(1, database.ExecuteScalar<int>("SELECT count(*) FROM Utilization WHERE ServerId = ? AND End IS NULL", running));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedWithoutTheUserNoticing()
        {
            // The server now issues access tokens that last two seconds.
            using (var phone = new Phone(seed => seed["settings"]["accessTokenSeconds"] = 2))
            {
                phone.LogIn();
                // The page loads the feedbacks with a token of its own: the one sent expires while the user types.
                phone.Host.Tap("☰ Menu");
                phone.Host.Tap(AppResources.PAGE_NAME_FEEDBACK);
                phone.Host.Type(3, "Le refroidisseur fuit.");
                // Waiting 2.1 s passes the two-second lifetime, so the token the page holds has
                // expired by the time the form is sent.
                Thread.Sleep(2100);

                string screen = phone.Host.Tap(AppResources.FEEDBACK_FORM_BUTTON);

                // The one message is the feedback's: no error, no login asked.
                Assert.EndsWith(Environment.NewLine + "> " + AppResources.FEEDBACK_SUCCESS + Environment.NewLine, screen);
                // Lines starting with "> " are messages. Having just one means that no error and
                // no login prompt came with the refresh.
                Assert.Single(screen.Split(Environment.NewLine), line => line.StartsWith("> "));
                lock (phone.Server.Gate)
                {
                    Assert.Equal("Le refroidisseur fuit.", S(phone.Server.Mine(phone.Server.Feedbacks, "jdupont").Single(), "message"));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        [Fact]
        public void ARefreshTokenTheServerNoLongerKnowsBringsTheLoginModal_ThePasswordResumesTheSession()
        {
            // Tokens last one second, so after the wait below the next call needs a refresh.
            using (var phone = new Phone(seed => seed["settings"]["accessTokenSeconds"] = 1))
            {
                phone.LogIn();
                // A server started afresh knows no session.
                phone.StartServer();
                // Waiting 1.1 s passes the one-second lifetime, so the app must refresh with a
                // token the restarted server never issued.
                Thread.Sleep(1100);

                phone.Host.Tap("☰ Menu");
                phone.Host.Tap(AppResources.PAGE_NAME_FEEDBACK);
                // After these taps the refused refresh shows: the screen is the login modal rather
                // than the feedback page.
                string screen = phone.Host.Tap(AppResources.COMMON_CLOSE);

                Assert.StartsWith(LoginPage, screen);
                // The modal keeps the session's login filled in and marked as inactive. Only the
                // password is typed, in field 2.
                Assert.Contains("Champ " + AppResources.INSTRUMENT_USER + " : jdupont (inactif)", screen);
                phone.Host.Type(2, "dupont123");
                screen = phone.Host.Tap("md-done");

                // The modal closes on the page the user was on.
                Assert.StartsWith("== " + AppResources.PAGE_NAME_FEEDBACK + " ==", screen);
                lock (phone.Server.Gate)
                {
                    // The restarted server counts one connection for this login, the one made
                    // through the modal.
                    Assert.Single(phone.Server.Mine(phone.Server.Connections, "jdupont"));
                }
                Assert.Empty(phone.Host.Crashes);
            }
        }

        /// <summary>The menu's power icon, then "yes".</summary>
        static void LogOut(Phone phone)
        {
            phone.Host.Tap("☰ Menu");
            phone.Host.Tap("md-power-settings-new");
            ConfirmLogOut(phone);
        }

        /// <summary>
        /// Answers "yes" to the logout question and returns the login page once the logout's sync
        /// has ended: its end closes every popup, the new-app notice too.
        /// </summary>
        static string ConfirmLogOut(Phone phone)
        {
            // Answer(true) says yes to the question on screen.
            string screen = phone.Host.Answer(true);
            var waited = Stopwatch.StartNew();
            // Polls every 100 ms for up to 30 s. On timeout it returns the last screen, so the
            // caller's StartsWith check fails instead of the loop waiting forever.
            while (!screen.StartsWith(LoginPage) && waited.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
                // Screen() rereads the current screen without acting on it, after WaitIdle.
                phone.Host.WaitIdle();
                screen = phone.Host.Screen();
            }
            return screen;
        }

        /// <summary>Types into the password field, whose number depends on the saved logins the list shows.</summary>
        static string TypePassword(Phone phone, string password)
        {
            // First throws if no password line is shown. The line wanted holds the field's number
            // in brackets just before "Champ".
            string field = phone.Host.Screen().Split(Environment.NewLine).First(line => line.Contains("] Champ " + AppResources.PASSWORD + " : "));
            // The number is the text between the line's first '[' and first ']'; for example "[3]
            // Champ ..." gives 3.
            return phone.Host.Type(int.Parse(field.Substring(field.IndexOf('[') + 1, field.IndexOf(']') - field.IndexOf('[') - 1)), password);
        }
    }
}
