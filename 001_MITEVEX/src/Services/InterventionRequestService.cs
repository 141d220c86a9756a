/*
 * Routes intervention-request operations to a web service, a local database and a connectivity
 * check, all passed in through the constructor. Creating a request goes to the web service when a
 * connection is reported. Otherwise the request is written to the local database, and the response
 * is marked Offline. Most lookups (types, locations, providers, senders, carriers, history) pass
 * straight through to the web service, but the eligible-instrument count is read from the local
 * database. Fetching ineligible markings also replaces the local IneligibleMarquage table with the
 * fetched list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.ViewModels.Filtering;
using Type = MITEVEX.Models.InterventionRequest.Type;

namespace MITEVEX.Services
{
    public class InterventionRequestService : IInterventionRequestService
    {
        /// <summary>
        /// Local store used for offline request creation, the eligible-instrument count and the
        /// cached ineligible markings.
        /// </summary>
        private IDatabase _database;
        private IWebServices _webService;
        /// <summary>
        /// Only MakeInterventionRequest consults this, once per call, to choose between the web
        /// service and local storage.
        /// </summary>
        private IConnectivityChecker _connectivityChecker;

        /// <summary>
        /// No null checks are made here, so a null dependency shows up only when a method first
        /// uses it.
        /// </summary>
        public InterventionRequestService(IDatabase database, IWebServices webService, IConnectivityChecker connectivityChecker)
        {
            this._database = database;
            this._webService = webService;
            this._connectivityChecker = connectivityChecker;
        }


        public async Task<InterventionRequestResponse> MakeInterventionRequest(InterventionRequestModel interventionRequestModel)
        {
            try
            {
                InterventionRequestResponse interventionRequestResponse;
                // The check runs once, before any work, so each request goes to one destination
                // only. If the web call then throws, the exception reaches the caller and nothing
                // is stored locally.
                if (_connectivityChecker.IsConnected())
                {
                    interventionRequestResponse = await _webService.CreateInterventionRequestHttpRequest(interventionRequestModel);
                }
                else
                {
                    await _database.InsertInterventionRequestAsync(interventionRequestModel);
                    // Only Offline is set on this response and its other fields keep their
                    // defaults, so callers tell a stored request from a sent one by that flag.
                    interventionRequestResponse = new InterventionRequestResponse();
                    interventionRequestResponse.Offline = true;
                }

                return interventionRequestResponse;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<Collection<Type>> GetInterventionRequestTypes()
        {
            return await _webService.GetInterventionRequestTypesAsync();
        }

        public async Task<List<string>> GetElligiblesInstrumentsMarquages(List<IFilteringCriteria> filteringCriterias, int offset, int limit)
        {
            try
            {
                // Criteria strings come first, then limit, then offset. For example, limit 20 and
                // offset 40 append "limit=20" and "offset=40" after the criteria strings, and the
                // list goes to the web service in that order.
                List<string> filteringStringCriterias = _buildStringFromSearchFilter(filteringCriterias);
                filteringStringCriterias.Add("limit=" + limit.ToString());
                filteringStringCriterias.Add("offset=" + offset.ToString());
                return await _webService.GetElligiblesInstrumentsMarquages(filteringStringCriterias);
            }
            catch (Exception e)
            {
                // Any failure, including a null criteria list, goes to the caller, so an error is
                // not taken for a page with no results.
                throw e;
            }
        }

        public async Task<IEnumerable<ServiceLocation>> GetInterventionRequestServiceLocations()
        {
            return await _webService.GetInterventionRequestServiceLocationsAsync();
        }

        public async Task<IEnumerable<InterventionProviderType>> GetInterventionRequestProvidersTypes()
        {
            return await _webService.GetInterventionRequestProvidersTypesAsync();
        }

        public async Task<IEnumerable<InternalProvider>> GetInterventionRequestInternalProviders()
        {
            return await _webService.GetInterventionRequestInternalProvidersAsync();
        }

        public async Task<IEnumerable<ExternalProvider>> GetInterventionRequestExternalProviders()
        {
            return await _webService.GetInterventionRequestExternalProvidersAsync();
        }

        public async Task<Collection<Sender>> GetInterventionRequestSenders()
        {
            return await _webService.GetInterventionRequestSendersAsync();
        }
        
        public async Task<Collection<CarrierMode>> GetInterventionRequestCarrierModes()
        {
            return await _webService.GetInterventionRequestCarrierModesAsync();
        }

        public async Task<Collection<Carrier>> GetInterventionRequestCarriers()
        {
            return await _webService.GetInterventionRequestCarriersAsync();
        }

        public async Task<ProviderDetail> GetInterventionRequestProviderDetail(int providerId)
        {
            return await _webService.GetInterventionRequestProviderDetailAsync(providerId);
        }

        /// <summary>
        /// Unlike the paged list above, the total is counted in the local database using the same
        /// criteria objects, so it reflects locally stored data rather than the web service.
        /// </summary>
        public async Task<int> GetElligibleInstrumentsCount(List<IFilteringCriteria> filteringCriterias)
        {
            return await _database.GetElligibleInstrumentsCount(filteringCriterias);

        }

        public async Task<List<string>> GetIneligiblesInstrumentsMarquages()
        {
            // The web call runs before the drop, so a failed fetch leaves the existing local table
            // untouched.
            List<string> ineligiblesStringList = await _webService.GetUnelligiblesInstrumentsMarquages();
            await _database.DropTable<IneligibleMarquage>();
            // Each fetched marking string becomes one row, and duplicates in the list are passed
            // to InsertOrReplaceModels as they come.
            var ineligiblesList = ineligiblesStringList.Select(s => new IneligibleMarquage { Marquage = s }).ToList();
            await _database.InsertOrReplaceModels(ineligiblesList);
            // Returns the fetched strings themselves, not a reread of the table.
            return ineligiblesStringList;
        }

        public async Task<User> GetSenderInfos(string lastName, string firstName)
        {
            try
            {
                return await _webService.GetUserInfos(lastName, firstName);
            }
            catch (Exception e)
            {
                // Any exception from the lookup, such as a network failure, becomes an empty User,
                // so callers see default fields instead of an error.
                return new User();
            }
        }

        public async Task<List<HistoryInterventionRequest>> GetAllInterventionRequests()
        {
            return await _webService.GetAllInterventionRequests();
        }

        public async Task DeleteInterventionRequest(int id)
        {
            await _webService.DeleteInterventionRequest(id);
        }

        public async Task<string> UpdateExpeditionDateToTodayAndGetPDF(int id)
        {
            return await _webService.UpdateExpeditionDateToTodayAndGetPDFInterventionRequest(id);
        }

        /// <summary>
        /// Calls GetQueryString on each criterion in list order. An empty list gives an empty
        /// result, to which the caller still adds limit and offset.
        /// </summary>
        private static List<string> _buildStringFromSearchFilter(List<IFilteringCriteria> filteringCriterias)
        {
            List<string> filteringStringCriterias = new List<string>();
            foreach (IFilteringCriteria iFilteringCriteria in filteringCriterias)
            {
                filteringStringCriterias.Add(iFilteringCriteria.GetQueryString());
            }

            return filteringStringCriterias;
        }
    }
}
