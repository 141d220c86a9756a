/*
 * Hands a bug report, already serialized as JSON, to the web services layer and awaits it; errors
 * reach the caller.
 */
using System.Threading.Tasks;
using MITEVEX.Helpers.Interfaces;

namespace MITEVEX.Services
{
    public class BugService : IBugService
    {
        private readonly IWebServices _webService;

        public BugService(IWebServices webService)
        {
            _webService = webService;
        }

        public async Task CreateBug(string jsonContent)
        {
            await _webService.CreateBug(jsonContent);
        }
    }
}
