/*
 * Declares asynchronous user operations: creating a utilization record from an online flag,
 * building a user list and deleting a user by login.
 */
using MITEVEX.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IUserService
    {
        Task CreateUtilization(bool userLoggedOnline);
        Task<List<User>> FillLordatixConnectionList();
        Task DeleteUserByLogin(string login);
    }
}
