/*
 * Exposes intervention request types, per-user intervention preferences and user lookup as an
 * async service, passing every call straight to the web service it receives through BaseService.
 * Each method awaits one web service call and returns its result unchanged, with no local state,
 * caching or required call order.
 */
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public class PreferencesInterventionService : BaseService, IPreferencesInterventionService
    {
        /// <summary>
        /// Both dependencies go to BaseService, which holds the _webService field that every method
        /// here relies on.
        /// </summary>
        public PreferencesInterventionService(IDatabase database, IWebServices webService)
            : base(database, webService)
        {
        }

        /// <summary>
        /// Type resolves from the MITEVEX namespaces, not System.Type; importing System here would make
        /// the name ambiguous.
        /// </summary>
        public async Task<Collection<Type>> GetInterventionRequestTypes()
        {
            return await _webService.GetInterventionRequestTypesAsync();
        }

        /// <summary>
        /// No filtering happens here; user and type are forwarded exactly as given.
        /// </summary>
        public async Task<List<PreferencesInterventionRequest>> GetPreferencesInterventions(Models.User user, Type type)
        {
            return await _webService.GetAllPreferencesInterventionAsync(user, type);
        }

        public async Task<Models.User> GetUserInfos(string lastName, string firstName)
        {
            return await _webService.GetUserInfos(lastName, firstName);
        }
        public async Task InsertPreferencesIntervention(PreferencesInterventionRequest preferencesInterventionRequest)
        {
            await _webService.CreatePreferenceInterventionAsync(preferencesInterventionRequest);
        }

        public async Task DeletePreferencesInterventionRequestByUser(PreferencesInterventionRequest pref)
        {
            await _webService.DeletePreferenceInterventionAsync(pref);
        }

        /// <summary>
        /// oldName is forwarded unchanged alongside the updated request; nothing here compares it
        /// with the request's current values.
        /// </summary>
        public async Task UpdatePreferencesInterventionRequest(PreferencesInterventionRequest pref, string oldName)
        {
            await _webService.UpdatePreferenceInterventionAsync(pref, oldName);
        }
    }
}
