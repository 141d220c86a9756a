/*
 * Declares the intervention-request contract: submitting a request model for a response, counting
 * and listing eligible instrument markings under filter criteria, and fetching reference lists
 * such as types, service locations, providers, senders, carrier modes and carriers. It also covers
 * request history, provider detail by id, sender lookup by name, deletion by id and a call that
 * returns a string for a given id. Every member is asynchronous.
 */
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.ViewModels.Filtering;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IInterventionRequestService
    {
        Task<Models.InterventionRequest.InterventionRequestResponse> MakeInterventionRequest(Models.InterventionRequest.InterventionRequestModel interventionRequestModel);
        Task<int> GetElligibleInstrumentsCount(List<IFilteringCriteria> filteringCriterias);
        Task<List<HistoryInterventionRequest>> GetAllInterventionRequests();
        Task<Collection<Models.InterventionRequest.Type>> GetInterventionRequestTypes();
        /// <summary>
        /// Pair with GetElligibleInstrumentsCount using the same criteria; here offset and limit
        /// follow the filter list, whereas IInstrumentService puts them first.
        /// </summary>
        Task<List<string>> GetElligiblesInstrumentsMarquages(List<IFilteringCriteria> filteringCriterias, int offset, int limit);
        Task<IEnumerable<ServiceLocation>> GetInterventionRequestServiceLocations();
        Task<IEnumerable<Models.InterventionRequest.InterventionProviderType>> GetInterventionRequestProvidersTypes();
        Task<IEnumerable<Models.InterventionRequest.InternalProvider>> GetInterventionRequestInternalProviders();
        Task<IEnumerable<Models.InterventionRequest.ExternalProvider>> GetInterventionRequestExternalProviders();
        Task<Collection<Sender>> GetInterventionRequestSenders();
        Task<Collection<Models.InterventionRequest.CarrierMode>> GetInterventionRequestCarrierModes();
        Task<Collection<Models.InterventionRequest.Carrier>> GetInterventionRequestCarriers();
        Task<Models.InterventionRequest.ProviderDetail> GetInterventionRequestProviderDetail(int providerId);
        Task<User> GetSenderInfos(string lastName, string firstName);
        Task DeleteInterventionRequest(int id);
        Task<string> UpdateExpeditionDateToTodayAndGetPDF(int id);
        Task<List<string>> GetIneligiblesInstrumentsMarquages();
    }
}
