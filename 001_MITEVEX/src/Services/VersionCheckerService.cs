/*
 * Forwards the app version to the web service's version check and returns its string-to-string
 * result as is; the database is not used here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MITEVEX.Helpers.Interfaces;

namespace MITEVEX.Services
{
    public class VersionCheckerService : BaseService, IVersionCheckerService
    {
        public VersionCheckerService(IDatabase database, IWebServices webservice): base(database, webservice)
        {}

        public async Task<Dictionary<string, string>> CheckAppVersion(string appversion)
        {
            return await _webService.CheckAppVersion(appversion);
        }
    }
}
