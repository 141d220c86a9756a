/*
 * Logs a user in, either online through the web service or offline against a SHA-512 password hash
 * kept in the local database. It then records a new connection with one utilization in the
 * database and starts a full synchronization page. Before each login, any open connection and
 * utilization are closed; logout stamps their end times and synchronizes connections, scans,
 * interventions and intervention requests. Token expiries live on the User object, while the
 * refresh token is put in secure storage under a per-login key, so RefreshAccessToken relies on an
 * earlier online login having stored it. A Locker ties ShowLoginModal to LogUser: the modal is
 * pushed only when the lock is taken, and it is released by a successful login or a failed push.
 */
using MITEVEX.Views;
using MITEVEX.Views.Login;
using MITEVEX.Models;
using Plugin.SecureStorage.Abstractions;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using Xamarin.Forms;
using System.Security.Cryptography;
using Plugin.DeviceInfo.Abstractions;
using MITEVEX.Helpers.Interfaces;

namespace MITEVEX.Services
{
    public class AuthenticationService : BaseService, IAuthenticationService
    {
        private readonly ISecureStorage _secureStorageService;
        private readonly IConnectivityChecker _connectivityChecker;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IHashService _hashService;
        private readonly IPageService _pageService;
        /// <summary>
        /// Shared between ShowLoginModal, which takes it before pushing the login page, and LogUser
        /// or a failed push, which release it.
        /// </summary>
        private Locker _loginModalLocker;

        public AuthenticationService(
            IDatabase database, 
            IWebServices webService, 
            ISecureStorage secureStorageService, 
            IConnectivityChecker connectivityChecker, 
            IDeviceInfo deviceInfo,
            IHashService hashService,
            IPageService pageService): base(database, webService)
        {
            _secureStorageService = secureStorageService;
            _connectivityChecker = connectivityChecker;
            _deviceInfo = deviceInfo;
            _hashService = hashService;
            _pageService = pageService;
            _loginModalLocker = new Locker();
        }

        public delegate Task AuthenticationEvent();

        /// <summary>
        /// The steps run in a fixed order: validate the inputs, close the previous connection and
        /// utilization, authenticate, reject deactivated accounts, then create the new records.
        /// Empty inputs throw a FormError, and an expired DesactivationDate throws
        /// DesactivatedAccountException before any new connection is stored.
        /// </summary>
        public async Task LogUser(string username, string password, bool redirectToMainPageAfterSync)
        {
            // Only trailing whitespace is removed, so leading spaces remain part of the login that
            // is compared and sent.
            string cleanUsername = username.TrimEnd();

            // These stay 0 when offline or when the server returns no last connection or
            // utilization. EndCurrentUtilization treats a ServerId of 0 as having nothing to end
            // remotely.
            int connectionServerId = 0;
            int utilizationServerId = 0;
            string deviceId = _deviceInfo.Id;

            this._checkUserAndPassword(cleanUsername, password);
            // Runs after input validation but before authentication, so a rejected password still
            // leaves the previous connection and utilization ended.
            await this.EndCurrentConnection();
            // Uses the default requestWs = false, so the previous utilization only gets a local
            // end time and is neither deleted nor ended on the server.
            await this.EndCurrentUtilization();

            User user;
            // Online login needs both device connectivity and a reachable web service; in every
            // other case the local hash is used.
            if (_connectivityChecker.IsConnected() && _connectivityChecker.CheckWebserviceAccess().Equals(ConnectivityCheckerStatus.ONLINE))
            {
                user = await _logUserOnline(cleanUsername, password, deviceId);
                // After an online login, the server's latest connection and utilization are read
                // so that their ids can be attached to the local records created below.
                var currentConnection = await _webService.GetLastConnection();
                var currentUtilization = await _webService.GetLastUtilization();
                if(currentConnection != null)
                    connectionServerId = currentConnection.ServerId;
                if (currentUtilization != null)
                    utilizationServerId = currentUtilization.ServerId;
            }
            else
            {
                user = await this._logUserOffline(cleanUsername, password);
            }

            // For online logins this check happens after the user and tokens have already been
            // stored locally.
            if (user.DesactivationDate < DateTime.Now)
            {
                throw new DesactivatedAccountException("account desactivated", AppResources.LOGIN_FAILURE_DESACTIVATED_ACCOUNT);
            }

            // CreatedOffline is read from LoggedUser.IsLoggedOnline, which _logUserOnline or
            // _logUserOffline has just set.
            await _createAndStoreConnectionAndUtilization(connectionServerId, utilizationServerId, deviceId);
            LoggedUser.IsLogged = true;
            if (_loginModalLocker.IsLocked)
            {
                _loginModalLocker.unlock();
            }
            _pageService.StartSynchronizationPage(SynchronizationStep.Step__all, redirectToMainPageAfterSync);
        }

        /// <summary>
        /// Builds one connection holding a single utilization, and both share the same timestamp
        /// and CreatedOffline flag.
        /// </summary>
        private async Task _createAndStoreConnectionAndUtilization(
            int connectionServerId, int utilizationServerId, string deviceId)
        {
            DateTime currentTime = DateTime.Now;
            bool createdOffline = !LoggedUser.IsLoggedOnline;
            Connection connection = new Connection
            {
                ServerId = connectionServerId,
                ConnectionHour = currentTime,
                DeviceIdentifier = deviceId,
                CreatedOffline = createdOffline,
                Utilizations = new System.Collections.Generic.List<Utilization>{
                    new Utilization {
                        ServerId = utilizationServerId,
                        Beginning = currentTime,
                        CreatedOffline = createdOffline
                    }
                }
            };
            await _database.InsertConnectionWithUtilizationsAsync(connection);
        }

        /// <summary>
        /// Hashes the password the same way _logUserOnline does before storing it, so an offline
        /// login matches only a user who has logged in online before on this device.
        /// </summary>
        private async Task<User> _logUserOffline(string username, string password)
        {
            //Authenticate offline with the hash in our database
            string hashedPw = _hashService.ComputeHashSHA512(password);
            
            User user = await _database.GetUserByLoginAndPasswordAsync(username, hashedPw);
            LoggedUser.user = user;
            LoggedUser.IsLoggedOnline = false;

            return user;
        }

        private async Task<User> _logUserOnline(string username, string password, string deviceId)
        {
            string appVersion = AppResources.APP_VERSION;
            // The token is requested first, because fetching user info needs its access token.
            LoginToken loginToken = await _webService.GetAccessTokenByLogin(username, password, deviceId, appVersion);
            User user = await _webService.GetUserInfo(loginToken.AccessToken);
            // Compute the hash and store the user locally
            string hashedPw = _hashService.ComputeHashSHA512(password);
            // The hash is saved with the user so that a later offline login can compare against
            // it.
            user.PwdHash = hashedPw;
            _setTokenForUser(user, loginToken);
            LoggedUser.user = user;
            LoggedUser.IsLoggedOnline = true;

            await _database.InsertUserAsync(user);

            return user;
        }

        /// <summary>
        /// Connections and utilizations get end times instead of being deleted, so they can be
        /// synchronized. The sync page is started with false, so there is no redirect to the main
        /// page, and the login flags are cleared only after the page has been started.
        /// </summary>
        public async Task LogoutUser()
        {
            await _database.UpdateCurrentConnection(DateTime.Now);
            await _database.UpdateCurrentUtilization(DateTime.Now);
            _pageService.StartSynchronizationPage(
                SynchronizationStep.Step__sync_connections 
                | SynchronizationStep.Step__sync_scans 
                | SynchronizationStep.Step__sync_interventions 
                | SynchronizationStep.Step__sync_interventions_requests,
                false
            );
            LoggedUser.IsLogged = false;
            LoggedUser.IsLoggedOnline = false;
        }

        public async Task RefreshAccessToken(User user)
        {
            // Get refresh token
            string refreshTokenKey = LoginToken.GetRefreshTokenKey(user.Login);
            // If nothing is stored for this login, null is passed to the refresh request.
            string refreshToken = _secureStorageService.GetValue(refreshTokenKey, defaultValue: null);

            LoginToken loginToken = await _webService.PostAccessTokenRefreshed(refreshToken, user.AccessToken);

            // Replaces the stored refresh token and both expiries with the values from the new
            // token.
            _setTokenForUser(user, loginToken);

        }

        /// <summary>
        /// The refresh expiry is checked first, so once it has passed the result is UNAUTHENTICATED
        /// even though the access token has also expired. For example, with access expiry 10:00,
        /// refresh expiry 12:00 and now 11:00, the result is ACCESS_TOKEN_INVALID.
        /// </summary>
        public static TokenStatus CheckTokenValidity(User user)
        {
            DateTime now = DateTime.Now;
            DateTime accessTokenExp = user.AccessTokenExp;
            DateTime refreshTokenExp = user.RefreshTokenExp;
            if (now >= refreshTokenExp)
            {
                return TokenStatus.UNAUTHENTICATED;
            }
            else if (now >= accessTokenExp)
            {
                return TokenStatus.ACCESS_TOKEN_INVALID;
            }
            else
            {
                return TokenStatus.OK;
            }
        }

        public void ShowLoginModal()
        {
            // Navigation has to run on the main thread, so this method returns before the modal is
            // actually pushed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The page is pushed only when doLock succeeds, which keeps repeated calls
                    // from stacking login modals.
                    if (_loginModalLocker.doLock())
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new LoginPage(true));

                    }
                }catch(Exception e)
                {
                    // Releases the lock so that a later call can try again, then rethrows.
                    _loginModalLocker.unlock();
                    throw e;
                }
                return;
            });
        }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws FormatException on an expiry string
        /// it cannot read, in which case the refresh token is not stored.
        /// </summary>
        private void _setTokenForUser(User user, LoginToken loginToken)
        {
            user.AccessToken = loginToken.AccessToken;
            user.RefreshTokenExp = DateTime.Parse(loginToken.RefreshTokenExp);
            user.AccessTokenExp = DateTime.Parse(loginToken.AccessTokenExp);
            // refresh token
            string refreshTokenKey = LoginToken.GetRefreshTokenKey(user.Login);
            _secureStorageService.SetValue(refreshTokenKey, loginToken.RefreshToken);
        }

        /// <summary>
        /// When connected, a connection created offline keeps a local end time so it can be ended
        /// remotely later, and one created online is deleted. When disconnected, the connection is
        /// always stamped.
        /// </summary>
        public async Task EndCurrentConnection()
        {
            Connection connection = await _database.FindCurrentConnection();
            if (connection == null)
                return;

            if (_connectivityChecker.IsConnected())
            {
                if (connection.CreatedOffline)
                {
                    // we must end it remotely latter, so we just update it with end time
                    await _database.UpdateCurrentConnection(DateTime.Now);
                }
                else
                {
                    await _database.DeleteCurrentConnection();
                }
            }
            else
            {
                //Regardless of the creation method, we end it
                await _database.UpdateCurrentConnection(DateTime.Now);
            }

        }

        /// <summary>
        /// The utilization is deleted only when the device is connected, it was created online and
        /// requestWs is true, and the server is told only when it has a ServerId. Every other case
        /// just stamps a local end time.
        /// </summary>
        public async Task EndCurrentUtilization(bool requestWs = false)
        {
            Utilization utilization = await _database.FindCurrentUtilization();
            if (utilization == null)
                return;

            if (_connectivityChecker.IsConnected())
            {
                if (!utilization.CreatedOffline & requestWs)
                {
                    if(utilization.ServerId != 0)
                        await _webService.PostEndCurrentUtilization(utilization.ServerId);
                    await _database.DeleteCurrentUtilization();
                }
                else
                {
                    // we must end it remotely later, so we just update it with end time
                    await _database.UpdateCurrentUtilization(DateTime.Now);
                }
            }
            else
            {
                //Regardless of the creation method, we end it
                await _database.UpdateCurrentUtilization(DateTime.Now);
            }

        }

        /// <summary>
        /// The username is checked first, so when both fields are empty only the username error is
        /// raised.
        /// </summary>
        private void _checkUserAndPassword(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw FormError.Create(FormErrorType.Empty, "Identifiant");
            }
            if (string.IsNullOrEmpty(password))
            {
                throw FormError.Create(FormErrorType.Empty, "Mot de passe");
            }
        }

        /// <summary>
        /// The values go from valid, to needing a refresh, to needing a new login, and
        /// CheckTokenValidity returns exactly one of them.
        /// </summary>
        public enum TokenStatus
        {
            OK,
            ACCESS_TOKEN_INVALID,
            UNAUTHENTICATED
        }
    }
}
