/*
 * Declares one asynchronous bulk call that takes a list of Intervention models together with a
 * string-keyed location dictionary.
 */
using MITEVEX.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IInterventionService
    {
        Task CreateManyInterventions(List<Intervention> interventions, Dictionary<string, string> location);
    }
}
