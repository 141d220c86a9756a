/*
 * Declares storage of intervention-request preferences: insert, list by user and type, update and
 * delete, plus lookups of request types and of user details by name. All calls are asynchronous.
 */
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IPreferencesInterventionService
    {
        Task InsertPreferencesIntervention(PreferencesInterventionRequest preferencesInterventionRequest);
        Task<Collection<Models.InterventionRequest.Type>> GetInterventionRequestTypes();
        Task<List<PreferencesInterventionRequest>> GetPreferencesInterventions(User user, Models.InterventionRequest.Type type);
        Task<User> GetUserInfos(string lastName, string firstName);
        Task DeletePreferencesInterventionRequestByUser(PreferencesInterventionRequest pref);
        /// <summary>
        /// The previous name is passed separately from the updated object, so callers must keep it
        /// before changing the name on the object.
        /// </summary>
        Task UpdatePreferencesInterventionRequest(PreferencesInterventionRequest preferencesInterventionRequest, string oldName);
    }
}
