/*
 * Calls the app's web services and HTTP client directly against the test server, without the UI. A
 * login gives tokens that expire in the future, and a wrong password raises UserNotFoundException
 * with its user message. An expired access token is refreshed before a request. A refresh token
 * unknown to a restarted server raises RefreshTokenInvalidException and stacks the login page. An
 * unknown barcode gives null. A listener that never answers ends in a TimeoutException carrying
 * the timeout message. _logIn sets up the session state these calls rely on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.Services;
using Plugin.SecureStorage.Abstractions;
using MITEVEX.Views.Login;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// Login and the session's tokens through WebServices and HttpWebClient against the replacement
    /// server.
    /// </summary>
    public class HttpWebClientTests : IDisposable
    {
        const string Login = "jdupont";
        const string Password = "dupont123";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Phone, released in
        /// Dispose.
        /// </summary>
        readonly Phone _app = new Phone();
        readonly IWebServices _webServices;

        public HttpWebClientTests()
        {
            // Field initialisers run before the constructor body, so _app already exists when the
            // container is asked for IWebServices.
            _webServices = AppContainer.Container.Resolve<IWebServices>();
        }

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public async Task Login_with_the_right_password_gives_tokens_and_a_wrong_one_the_user_not_found_error()
        {
            LoginToken token = await _webServices.GetAccessTokenByLogin(Login, Password, "test-device", AppResources.APP_VERSION);
            Assert.False(string.IsNullOrEmpty(token.AccessToken));
            Assert.False(string.IsNullOrEmpty(token.RefreshToken));
            // The expiry values come back as strings and are parsed here, then compared with the
            // local clock.
            Assert.True(DateTime.Parse(token.AccessTokenExp) > DateTime.Now);
            Assert.True(DateTime.Parse(token.RefreshTokenExp) > DateTime.Now);

            var wrong = await Assert.ThrowsAsync<UserNotFoundException>(
                () => _webServices.GetAccessTokenByLogin(Login, Password + "x", "test-device", AppResources.APP_VERSION));
            Assert.Equal(AppResources.LOGIN_FAILURE_WRONG_CREDENTIALS, wrong.FormattedMessage);
        }

        [Fact]
        public async Task An_expired_access_token_is_refreshed_before_the_request()
        {
            // The server is restarted with one-second access tokens, so the 1.5 s wait below
            // leaves the token expired.
            _app.StartServer(seed => seed["settings"]["accessTokenSeconds"] = 1);
            User user = await _logIn();
            string firstToken = user.AccessToken;
            await Task.Delay(1500);

            // The server refuses an expired access token, so this succeeds only with a new one.
            await _webServices.GetLastConnection();

            // user is the object _logIn stored as LoggedUser.user. Its token changing shows that
            // the refresh updated the logged-in session in place.
            Assert.NotEqual(firstToken, user.AccessToken);
        }

        [Fact]
        public async Task A_refresh_token_the_server_refuses_raises_RefreshTokenInvalidException_and_asks_to_log_in()
        {
            _app.StartServer(seed => seed["settings"]["accessTokenSeconds"] = 1);
            await _logIn();
            // A server started afresh knows no session.
            _app.StartServer();
            // Waiting past the one-second lifetime forces a refresh, which the new server refuses.
            await Task.Delay(1500);

            var refused = await Assert.ThrowsAsync<RefreshTokenInvalidException>(() => _webServices.GetLastConnection());

            Assert.Equal(RefreshTokenInvalidException.USER_NOT_FOUND_WITH_REFRESH_TOKEN, refused.Message);
            _app.Host.WaitIdle();
            // The refusal puts a login page on the modal stack. WaitIdle lets the queued UI work
            // finish before the stack is read.
            Assert.IsType<LoginPage>(Application.Current.MainPage.Navigation.ModalStack.Last());
        }

        [Fact]
        public async Task A_barcode_the_server_does_not_know_gives_null()
        {
            await _logIn();

            Assert.Null(await _webServices.GetInstrumentByBarcode("INCONNU-0000", ScanService.BarcodeTypeToSearch.All));
        }

        [Fact]
        public async Task A_server_that_takes_the_request_and_never_answers_gives_the_response_timeout_message()
        {
            // Port 0 lets the system choose a free port. Connections to it can be made, but
            // nothing ever reads or replies, so only the response timeout can end the request.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var request = new HttpRequest("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/api/users/my-info", "GET");

                var timeout = await Assert.ThrowsAsync<TimeoutException>(() => DependencyService.Get<IHttpWebRequest>().RunHttpRequest(request));

                // The text shown to the user travels in Exception.Data under
                // CustomException.UserMessageKey, apart from the exception's Message.
                Assert.Equal(AppResources.SERVER_RESPONSE_TIMEOUT_ERROR, timeout.Data[CustomException.UserMessageKey]);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion above
                // fails.
                silent.Stop();
            }
        }

        /// <summary>The session the app keeps after an online login: the user with its tokens, the refresh token stored apart.</summary>
        async Task<User> _logIn()
        {
            // Rebuilds the session a login leaves behind. The user's info is fetched with the new
            // access token and both expiries are parsed. The refresh token is saved in secure
            // storage under a per-login key, and the user becomes LoggedUser.user, so later calls
            // have a session and a refresh token to use.
            LoginToken token = await _webServices.GetAccessTokenByLogin(Login, Password, "test-device", AppResources.APP_VERSION);
            User user = await _webServices.GetUserInfo(token.AccessToken);
            user.AccessToken = token.AccessToken;
            user.AccessTokenExp = DateTime.Parse(token.AccessTokenExp);
            user.RefreshTokenExp = DateTime.Parse(token.RefreshTokenExp);
            AppContainer.Container.Resolve<ISecureStorage>().SetValue(LoginToken.GetRefreshTokenKey(user.Login), token.RefreshToken);
            LoggedUser.user = user;
            return user;
        }
    }
}
