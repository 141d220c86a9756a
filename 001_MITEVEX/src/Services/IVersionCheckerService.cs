/*
 * Declares one asynchronous check that takes a version string and yields string key-value pairs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IVersionCheckerService
    {
        Task<Dictionary<string, string>> CheckAppVersion(string appversion);
    }
}
