using System.Threading;
using System.Threading.Tasks;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using Xamarin.Forms;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// Puts the logged user's access token on each request, refreshing it first when it has
    /// expired, and hands the send to the platform transport.
    /// </summary>
    public class HttpWebClient : IHttpWebRequest
    {
        private static readonly SemaphoreSlim _tokenSemaphore = new SemaphoreSlim(1, 1);

        public IAuthenticationService AuthenticationService { get; set; }

        public async Task<string> RunHttpRequest(HttpRequest httpRequest)
        {
            User user = LoggedUser.user;
            // Login, refresh and version check go without a token, so a refresh never loops; a
            // request that carries its own token keeps it.
            if (user != null && !_isAnonymous(httpRequest.URI) && !httpRequest.Headers.ContainsKey("Authorization"))
            {
                await _checkAccessToken(user);
                httpRequest.AddAuthorizationHeader(user.AccessToken);
            }
            return await DependencyService.Get<IHttpWebRequest>().RunHttpRequest(httpRequest);
        }

        private async Task _checkAccessToken(User user)
        {
            await _tokenSemaphore.WaitAsync();
            try
            {
                switch (Services.AuthenticationService.CheckTokenValidity(user))
                {
                    case Services.AuthenticationService.TokenStatus.UNAUTHENTICATED:
                        throw _refreshTokenInvalid(RefreshTokenInvalidException.REFRESH_TOKEN_EXPIRED);
                    case Services.AuthenticationService.TokenStatus.ACCESS_TOKEN_INVALID:
                        try
                        {
                            await AuthenticationService.RefreshAccessToken(user);
                        }
                        catch (WebserverErrorException e) when (_refusalReason(e.WebserverError) != null)
                        {
                            throw _refreshTokenInvalid(_refusalReason(e.WebserverError));
                        }
                        break;
                }
            }
            finally
            {
                _tokenSemaphore.Release();
            }
        }

        private RefreshTokenInvalidException _refreshTokenInvalid(string reason)
        {
            AuthenticationService.ShowLoginModal();
            return new RefreshTokenInvalidException(reason);
        }

        /// <summary>
        /// The server's reason for refusing the refresh token, or null for any other error.
        /// </summary>
        private static string _refusalReason(WebserverError error)
        {
            foreach (string reason in new[] { RefreshTokenInvalidException.USER_NOT_FOUND_WITH_REFRESH_TOKEN, RefreshTokenInvalidException.REFRESH_TOKEN_EXPIRED })
            {
                if (error.Code == reason || error.Error == reason)
                {
                    return reason;
                }
            }
            return null;
        }

        private static bool _isAnonymous(string uri)
        {
            return uri.StartsWith(WebServicesRouting.AccessTokenByLoginURI)
                || uri.StartsWith(WebServicesRouting.AccessTokenRefreshedURI)
                || uri.StartsWith(WebServicesRouting.VersionCheckURI);
        }
    }
}
