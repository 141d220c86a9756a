/*
 * Reads and deletes stored users through the database and records a usage session, a utilization,
 * for the current connection. CreateUtilization first asks the server to create the utilization
 * when the device is online and the user logged in online, then stores a local row that keeps the
 * server id when one came back and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;
using Plugin.SecureStorage;
using MITEVEX.ViewModels;
using MITEVEX.Models;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Helpers;
using MITEVEX.Exceptions;

namespace MITEVEX.Services
{
    public class UserService : BaseService, IUserService
    {

        private IConnectivityChecker _connectivityChecker;

        public UserService(IDatabase database,
                            IWebServices webservices,
                            IConnectivityChecker connectivityChecker) : base(database, webservices)
        {
            _connectivityChecker = connectivityChecker;
        }

        /// <summary>
        /// Returns every user stored in the local database, with no filtering.
        /// </summary>
        public async Task<List<User>> FillLordatixConnectionList()
        {
                return await _database.FindAllUsers();
        }

        /// <summary>
        /// Errors from the database delete reach the caller.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteUserByLogin(string login)
        {

            try
            {
                await _database.DeleteUserByLogin(login);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Failures here go to ExceptionHandler and are not rethrown, so callers cannot tell
        /// whether a row was stored.
        /// </summary>
        public async System.Threading.Tasks.Task CreateUtilization(bool userLoggedOnline)
        {
            try
            {
                var currentConnection = await _database.FindCurrentConnection();
                // With no current connection nothing is recorded and no server call is made.
                if (currentConnection == null)
                    return;

                // 0 marks a utilization with no server counterpart; it stays 0 when offline, when
                // the login was offline, or when the server returns null.
                var utilizationServerId = 0;
                if (_connectivityChecker.IsConnected() && userLoggedOnline)
                {
                    var createdUtilization = await _webService.CreateUtilization(DateTime.Now);
                    if (createdUtilization != null)
                    {
                        utilizationServerId = createdUtilization.ServerId;
                    }
                }

                // Beginning reads the clock again, so it can be slightly later than the time sent
                // to the server; CreatedOffline is true when ConnectivityChecker.Instance reports
                // no connection or the login was offline.
                await _database.InsertUtilization(new Utilization
                {
                    ServerId = utilizationServerId,
                    Beginning = DateTime.Now,
                    ConnectionId = currentConnection.Id,
                    CreatedOffline = !ConnectivityChecker.Instance.IsConnected() || !userLoggedOnline
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
