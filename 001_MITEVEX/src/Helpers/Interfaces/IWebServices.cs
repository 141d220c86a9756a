/*
 * Declares the calls the app makes to its server. These cover login, token refresh and user
 * lookup, the app version check, instrument lookup and update by marquage, favorites, scans,
 * connections and utilizations, and interventions. They also cover intervention requests with
 * their reference lists and preferences, feedback, bug reports and notifications. Every method is
 * asynchronous and returns a Task, and many take or return model types that IDatabase also stores.
 */
using System.Collections.Generic;
using MITEVEX.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using MITEVEX.Services;

namespace MITEVEX.Helpers.Interfaces
{
    public interface IWebServices
    {
        /// <summary>
        /// Takes a pre-serialised JSON string rather than a model, as does PushInstrumentsUpdates.
        /// </summary>
        Task CreateBug(string jsonContent);

        Task<PushResponse> PushInstrumentsUpdates(string jsonString);

		Task<Collection<Models.InterventionRequest.Type>> GetInterventionRequestTypesAsync ();

		Task<List<string>> GetElligiblesInstrumentsMarquages(List<string> queryStringParameters);

		Task<IEnumerable<ServiceLocation>> GetInterventionRequestServiceLocationsAsync ();
		Task<IEnumerable<InterventionProviderType>> GetInterventionRequestProvidersTypesAsync ();
		Task<IEnumerable<InternalProvider>> GetInterventionRequestInternalProvidersAsync ();
		Task<IEnumerable<ExternalProvider>> GetInterventionRequestExternalProvidersAsync ();
        Task<ICollection<Feedback>> GetFeedbacks();

		Task<Collection<Sender>> GetInterventionRequestSendersAsync ();
		Task<Collection<CarrierMode>> GetInterventionRequestCarrierModesAsync ();
		Task<Collection<Carrier>> GetInterventionRequestCarriersAsync ();
		Task<ProviderDetail> GetInterventionRequestProviderDetailAsync (int providerId);
        Task<Instrument> GetInstrumentByBarcode(string marquage, ScanService.BarcodeTypeToSearch barcodeType);

        Task<User> GetUserInfo(string token);
        /// <summary>
        /// Needs the device id and app version along with the credentials. PostAccessTokenRefreshed
        /// below takes the refresh token and the old token instead.
        /// </summary>
        Task<LoginToken> GetAccessTokenByLogin(string login, string password, string deviceId, string appversion);

        Task<List<string>> GetAllMarquageForUser();

        Task<Connection> GetLastConnection();

        Task<Utilization> GetLastUtilization();

        Task<List<PreferencesInterventionRequest>> GetAllPreferencesInterventionAsync (User user, Models.InterventionRequest.Type type);

        Task<UpdateResult> UpdateInstrumentsByMarquage(IList<string> marquages, Instrument instrument);

        Task<LoginToken> PostAccessTokenRefreshed(string refreshToken, string oldToken);

        Task<User> GetUserInfos(string lastName, string firstName);

        Task PostLogoutUser(int connectionId);

        Task<Utilization> CreateUtilization(DateTime beginning);

        Task PostEndCurrentUtilization(int utilizationId);

        Task PostConnections(IEnumerable<Connection> connections);

        Task<List<Scan>> CreateManyScansHttpRequest(List<Scan> scans);

        Task<Scan> CreateScan(Scan scan);

        Task CreateFavorite(string instrumentId);

        Task<InterventionRequestResponse> CreateInterventionRequestHttpRequest(InterventionRequestModel interventionRequestModel);

        Task RemoveFavorite(string instrumentId);

        Task CreateManyInterventionRequestsHttpRequest(IEnumerable<InterventionRequestModel> interventionRequests);

        /// <summary>
        /// Besides the interventions, takes a location as string key and value pairs.
        /// </summary>
        Task<UpdateResult> CreateManyInterventions(List<Intervention> interventions, Dictionary<string, string> location);

        Task CreateFeedbackAsync(Feedback feedback);

        /// <summary>
        /// Takes a long timestamp, the same type that IDatabase.GetMaxTimestamp returns.
        /// </summary>
        Task<List<string>> GetMarquageInstrumentsToUpdate(long instrumentMaxTimeStamp);

        Task<List<string>> GetUnelligiblesInstrumentsMarquages();

        /// <summary>
        /// This method and GetElligiblesInstrumentsMarquages take query-string parameters as plain
        /// strings, whereas IDatabase.GetEligibleInstrumentsCount takes filtering criteria objects.
        /// </summary>
        Task<int> GetEligibleInstrumentsCount(List<string> queryStringParameters);

        Task<List<Instrument>> GetListOfInstrumentFromMarquage(List<string> listOfMarquage);

        Task<List<HistoryInterventionRequest>> GetAllInterventionRequests();

        Task<List<string>> GetAllFavorites();

        Task SendAllFavorites(List<string> favoritesMarquages);

        Task DeleteInterventionRequest(int id);

        Task<string> UpdateExpeditionDateToTodayAndGetPDFInterventionRequest(int id);

        /// <summary>
        /// Sends the app version and returns string key and value pairs.
        /// </summary>
        Task<Dictionary<string, string>> CheckAppVersion(string appversion);

        Task CreatePreferenceInterventionAsync(PreferencesInterventionRequest preferencesInterventionRequest);

        /// <summary>
        /// Unlike creation, an update also takes a form title.
        /// </summary>
        Task UpdatePreferenceInterventionAsync(PreferencesInterventionRequest preferencesInterventionRequest, string formTitle);

        Task DeletePreferenceInterventionAsync (PreferencesInterventionRequest prefInt);

        Task<List<Instrument>> GetPelratoVersionOfInstruments(List<string> instruments);

        Task<List<InstrumentNotifications>> FetchNotifications();

        Task DeleteNotifications (List<InstrumentNotifications> notificationsToDelete);

		/// <summary>
		/// Receives the ids to leave out as a list of ints.
		/// </summary>
		Task<List<Scan>> GetSomeScansWebserver(List<int> excludedScans);
    }
}
