/*
 * Declares the authentication contract: asynchronous login, logout, token refresh and two
 * session-ending calls, plus one synchronous call that shows a login modal.
 */
using System.Threading.Tasks;
using MITEVEX.Models;

namespace MITEVEX.Services
{
    public interface IAuthenticationService
    {
        Task LogUser(string username, string password, bool redirectToMainPageAfterSync);
        Task LogoutUser();
        Task RefreshAccessToken(User user);
        Task EndCurrentConnection();
        Task EndCurrentUtilization(bool requestWS);
        void ShowLoginModal();
    }
}
