/*
 * Client for the app's web server. Each method asks WebServicesRouting to build a request, sends
 * it through the injected IHttpWebRequest, and, where a result is expected, turns the reply text
 * into models, mostly through ParseDataFromJson. The injected client is the only state, so calls
 * don't depend on one another. The exception is UpdateInstrumentsByMarquage, which needs a
 * logged-in user. Errors reach the caller, with two exceptions: an instrument lookup answered with
 * 404 yields null, and a failed login becomes UserNotFoundException unless it is
 * IxravelDownException.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MITEVEX.Helpers
{
    public class WebServices : IWebServices
    {
        /// <summary>
        /// Every request goes through this client. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        IHttpWebRequest _httpWebClient;

        /// <summary>
        /// The client is stored as given; a null client fails on the first request with
        /// NullReferenceException.
        /// </summary>
        public WebServices(IHttpWebRequest httpWebClient)
        {
            _httpWebClient = httpWebClient;
        }


        /// <summary>
        /// Any exception, from the request or from parsing, shows up when the caller awaits the
        /// task. A malformed body arrives as MalformedJsonException, because JsonToCollection wraps
        /// parse failures.
        /// </summary>
        public async Task<Collection<Models.InterventionRequest.Type>> GetInterventionRequestTypesAsync()
        {
            try
            {
                string json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestTypes());
                return ParseDataFromJson.JsonToCollection<Models.InterventionRequest.Type>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// The declared return type is IEnumerable, but the object returned is the Collection built
        /// by the parser; the three provider lists below work the same way.
        /// </summary>
        public async Task<IEnumerable<ServiceLocation>> GetInterventionRequestServiceLocationsAsync()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestServiceLocations());
                return ParseDataFromJson.JsonToCollection<ServiceLocation>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<IEnumerable<InterventionProviderType>> GetInterventionRequestProvidersTypesAsync()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestProvidersTypes());
                return ParseDataFromJson.JsonToCollection<InterventionProviderType>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<IEnumerable<InternalProvider>> GetInterventionRequestInternalProvidersAsync()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestInternalProviders());
                return ParseDataFromJson.JsonToCollection<InternalProvider>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<IEnumerable<ExternalProvider>> GetInterventionRequestExternalProvidersAsync()
        {
            try
            {

                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestExternalProviders());
                return ParseDataFromJson.JsonToCollection<ExternalProvider>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// The query parameters go to the routing helper unchanged. The reply must be a JSON array
        /// of strings, which is copied into a new List.
        /// </summary>
        public async Task<List<string>> GetElligiblesInstrumentsMarquages(List<string> queryStringParameters)
        {
            return ParseDataFromJson.JsonToStringArray(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetElligiblesInstrumentsMarquagesRequest(queryStringParameters))).ToList();
        }

        public async Task<List<string>> GetUnelligiblesInstrumentsMarquages()
        {
            return ParseDataFromJson.JsonToStringArray(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetUnelligiblesInstrumentsMarquagesRequest())).ToList();
        }


        public async Task<Collection<Sender>> GetInterventionRequestSendersAsync()
        {
            try
            {
                string json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestSenders());
                return ParseDataFromJson.JsonToCollection<Sender>(json);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<Collection<CarrierMode>> GetInterventionRequestCarrierModesAsync()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestCarrierModes());
                return ParseDataFromJson.JsonToCollection<CarrierMode>(json);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<Collection<Models.InterventionRequest.Carrier>> GetInterventionRequestCarriersAsync()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestCarriers());
                return ParseDataFromJson.JsonToCollection<Models.InterventionRequest.Carrier>(json);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The reply must be a single JSON object, because JsonStringToObject rejects arrays.
        /// </summary>
        public async Task<ProviderDetail> GetInterventionRequestProviderDetailAsync(int providerId)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInterventionRequestProviderDetail(providerId));
                return ParseDataFromJson.JsonStringToObject<ProviderDetail>(json);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// A 404 reply returns null instead of throwing, so callers must treat null as no matching
        /// instrument. Example: an unknown marquage answered with 404 gives null; the same call
        /// answered with 500 rethrows the WebserverErrorException.
        /// </summary>
        public async Task<Instrument> GetInstrumentByBarcode(string marquage, ScanService.BarcodeTypeToSearch barcodeType)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetInstrumentByMarquageHttpRequest(marquage, barcodeType));

                return ParseDataFromJson.JsonToInstrument(json);
            }
            catch (WebserverErrorException ex)
            {
                // Only status 404 is mapped to null; any other server status is rethrown.
                if (ex.WebserverError.Status == 404) return null;
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The reply body is discarded; success means only that RunHttpRequest completed without
        /// throwing.
        /// </summary>
        public async Task PostLogoutUser(int connectionId)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.PostLogoutUser(connectionId));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<Connection> GetLastConnection()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetLastConnection());
                // The reply must be one JSON object describing a Connection.
                return ParseDataFromJson.JsonToConnection(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<Utilization> GetLastUtilization()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetLastUtilization());
                return ParseDataFromJson.JsonToUtilization(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The whole sequence goes in a single request, and the reply body is ignored.
        /// </summary>
        public async Task PostConnections(IEnumerable<Connection> connections)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.PostConnections(connections));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the Utilization parsed from the server's reply to the creation request, not an
        /// object built locally from beginning.
        /// </summary>
        public async Task<Utilization> CreateUtilization(DateTime beginning)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.PostUtilization(beginning));
                return ParseDataFromJson.JsonToUtilization(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task PostEndCurrentUtilization(int utilizationId)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.PostEndCurrentUtilization(utilizationId));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<UpdateResult> UpdateInstrumentsByMarquage(IList<String> marquages, Instrument instrument)
        {
            try
            {
                // Reads the login from the static LoggedUser before any request is built. If no
                // user is set, this throws inside the try, nothing is sent, and the exception
                // reaches the caller.
                String login = LoggedUser.user.Login;
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.UpdateInstrumentsByMarquageHttpRequest(login, marquages, instrument));
                return ParseDataFromJson.JsonToUpdateResult(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<User> GetUserInfo(String token)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetUserInfoHttpRequest(token));
                return ParseDataFromJson.JsonToUser(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Any failure except IxravelDownException is reported as wrong credentials. Network and
        /// parse errors therefore also show the credentials message.
        /// </summary>
        public async Task<LoginToken> GetAccessTokenByLogin(String login, String password, string deviceId, string appversion)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetAccessTokenByLoginHttpRequest(login, password, deviceId, appversion));
                return ParseDataFromJson.JsonToAccessToken(json);
            }
            catch (IxravelDownException)
            {
                // A bare throw passes the same exception object on, with its stack, so callers can
                // tell this case apart from bad credentials.
                throw;
            }
            catch (Exception)
            {
                // The original failure is dropped; only the localized wrong-credentials message
                // travels with the new exception.
                throw new UserNotFoundException("username not found or wrong password", AppResources.LOGIN_FAILURE_WRONG_CREDENTIALS);
            }
        }



        public async Task<LoginToken> PostAccessTokenRefreshed(String refreshToken, String oldToken)
        {
            try
            {
                // Sends the refresh token together with the old token and parses the reply into a
                // fresh LoginToken.
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.PostAccessTokenRefreshedHttpRequest(refreshToken, oldToken));
                return ParseDataFromJson.JsonToAccessToken(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// jsonString is already serialized and is passed on as it is; the reply must be a JSON
        /// object.
        /// </summary>
        public async Task<PushResponse> PushInstrumentsUpdates(string jsonString)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.PushInstrumentsUpdates(jsonString));
                return ParseDataFromJson.JsonStringToObject<PushResponse>(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateScanCounterHttpRequest(int scanId, ScanCounter newScanCounter)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.UpdateScanCounterHttpRequest(scanId, newScanCounter));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// No try block, so request and parse errors reach the caller directly. The returned Scan
        /// is parsed from the server's reply, not the object passed in.
        /// </summary>
        public async Task<Scan> CreateScan(Scan scan)
        {
            var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateScanHttpRequest(scan));
            return ParseDataFromJson.JsonStringToObject<Scan>(json);
        }

        public async Task<List<Scan>> CreateManyScansHttpRequest(List<Scan> scans)
        {
            // The reply must be a JSON array of scan objects; any parse failure becomes
            // MalformedJsonException.
            return ParseDataFromJson.JsonToCollection<Scan>(await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateManyScansHttpRequest(scans))).ToList();
        }

        public async Task<UpdateResult> CreateManyInterventions(List<Intervention> interventions, Dictionary<string, string> location)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateManyInterventionsHttpRequest(interventions, location));
                // The reply has the same counts-and-marquages shape as UpdateInstrumentsByMarquage
                // and is read the same way.
                return ParseDataFromJson.JsonToUpdateResult(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<InterventionRequestResponse> CreateInterventionRequestHttpRequest(InterventionRequestModel interventionRequestModel)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateInterventionRequestHttpRequest(interventionRequestModel));
                // Deserialized directly with JsonConvert, without the top-level object check that
                // ParseDataFromJson does elsewhere.
                InterventionRequestResponse toReturn = JsonConvert.DeserializeObject<InterventionRequestResponse>(json);
                toReturn.Offline = false; // Ce n'est pas une unsaved intervention request
                // Keeps the raw reply text next to the parsed fields.
                toReturn.SourceString = json;
                return toReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task CreateManyInterventionRequestsHttpRequest(IEnumerable<InterventionRequestModel> interventionRequests)
        {
            try
            {
                // The whole sequence goes in one request; nothing is parsed from the reply.
                await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateManyInterventionRequestsHttpRequest(interventionRequests));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task CreateFeedbackAsync(Feedback feedback)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateFeedbackHttpRequest(feedback));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<Feedback>> GetFeedbacks()
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetFeedbacksHttpRequest());
                return ParseDataFromJson.JsonToCollection<Feedback>(json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> GetEligibleInstrumentsCount(List<string> queryStringParameters)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetEligibleInstrumentsCount(queryStringParameters));
                // The reply is plain integer text, not JSON. Example: a body of 42 returns 42; a
                // non-numeric body throws FormatException, and a value beyond Int32 throws
                // OverflowException.
                return int.Parse(json);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<User> GetUserInfos(string lastName, string firstName)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.GetUserInfosFromNameHttpRequest(lastName, firstName));
                return ParseDataFromJson.JsonStringToObject<User>(json);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<Dictionary<string, string>> CheckAppVersion(string appversion)
        {
            try
            {
                var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.CheckAppVersion(appversion));
                // The reply must be a JSON object whose values can be read as strings.
                return ParseDataFromJson.JsonStringToObject<Dictionary<string, string>>(json);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<List<string>> GetAllMarquageForUser()
        {
            return ParseDataFromJson.JsonToStringArray(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetAllMarquageForUser())).ToList();
        }

        public async Task<List<string>> GetMarquageInstrumentsToUpdate(long instrumentMaxTimeStamp)
        {
            // The timestamp goes to the routing helper; the reply is a JSON array of marquages.
            return ParseDataFromJson.JsonToStringArray(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetMarquageInstrumentsToUpdate(instrumentMaxTimeStamp))).ToList();
        }

        public async Task<List<Instrument>> GetListOfInstrumentFromMarquage(List<string> listOfMarquage)
        {
            // Each element of the reply array must be an instrument object; parse failures become
            // MalformedJsonException.
            return ParseDataFromJson.JsonToCollection<Instrument>(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetListOfInstrumentFromMarquage(listOfMarquage))).ToList();
        }

        public async Task CreatePreferenceInterventionAsync(PreferencesInterventionRequest prefInter)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.CreatePreferenceInterventionHttpRequest(prefInter));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdatePreferenceInterventionAsync(PreferencesInterventionRequest prefInter, string oldName)
        {
            try
            {
                // oldName is handed to the routing helper alongside prefInter; the reply is
                // ignored.
                await _httpWebClient.RunHttpRequest(WebServicesRouting.UpdatePreferenceInterventionHttpRequest(prefInter, oldName));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletePreferenceInterventionAsync(PreferencesInterventionRequest prefInter)
        {
            try
            {
                await _httpWebClient.RunHttpRequest(WebServicesRouting.DeletePreferenceInterventionHttpRequest(prefInter));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<PreferencesInterventionRequest>> GetAllPreferencesInterventionAsync(User user, Models.InterventionRequest.Type type)
        {
            try
            {
                // Both user and type go to the routing helper, and the reply array is copied into
                // a List.
                return ParseDataFromJson.JsonToCollection<PreferencesInterventionRequest>(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetAllPreferencesInterventionHttpRequest(user, type))).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<HistoryInterventionRequest>> GetAllInterventionRequests()
        {
            // No try block, so errors reach the caller directly.
            return ParseDataFromJson.JsonToCollection<HistoryInterventionRequest>(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetAllInterventionRequests())).ToList();
        }

        public async Task DeleteInterventionRequest(int id)
        {
            // The reply body is ignored; only success or an exception is reported.
            await _httpWebClient.RunHttpRequest(WebServicesRouting.DeleteInterventionRequests(id));
        }

        public async Task<List<Instrument>> GetPelratoVersionOfInstruments(List<string> instruments)
        {
            return ParseDataFromJson.JsonToCollection<Instrument>(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetPelratoVersionOfInstruments(instruments))).ToList();
        }

        public async Task<string> UpdateExpeditionDateToTodayAndGetPDFInterventionRequest(int id)
        {
            var definitionType = new { pdf = "" };
            var json = await _httpWebClient.RunHttpRequest(WebServicesRouting.UpdateExpeditionDateToTodayAndGetPDFInterventionRequest(id));
            // The anonymous definition only tells the deserializer to read a pdf string property
            // from the reply object, and that string is returned unchanged. Example: a reply
            // {"pdf":"abc"} returns abc.
            var definition = ParseDataFromJson.JsonToAnonymousType(json, definitionType);
            return definition.pdf;
        }

        public async Task CreateBug(string jsonContent)
        {
            // jsonContent is passed through unchanged, and nothing is read from the reply.
            await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateBug(jsonContent));
        }

        public async Task CreateFavorite(String instrumentId)
        {
            // Adding and removing a favorite are separate requests built from the same
            // instrumentId string; both replies are ignored.
            await _httpWebClient.RunHttpRequest(WebServicesRouting.CreateFavorite(instrumentId));
        }

        public async Task RemoveFavorite(String instrumentId)
        {
            await _httpWebClient.RunHttpRequest(WebServicesRouting.RemoveFavorite(instrumentId));
        }

        public async Task<List<String>> GetAllFavorites()
        {
            // The reply must be a JSON array of strings.
            return ParseDataFromJson.JsonToStringArray(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetAllFavorites())).ToList();
        }

        public async Task SendAllFavorites(List<String> favoritesMarquages)
        {
            // The whole list is sent in one request.
            await _httpWebClient.RunHttpRequest(WebServicesRouting.SendFavorites(favoritesMarquages));
        }


        public async Task<List<InstrumentNotifications>> FetchNotifications()
        {
            // Elements of the reply array must be objects; parse failures become
            // MalformedJsonException.
            return ParseDataFromJson.JsonToCollection<InstrumentNotifications>(await _httpWebClient.RunHttpRequest(WebServicesRouting.FetchNotifications())).ToList();
        }


        public async Task DeleteNotifications(List<InstrumentNotifications> notificationsToDelete)
        {
            // The notifications to delete go to the routing helper in one request, and the reply
            // is ignored.
            await _httpWebClient.RunHttpRequest(WebServicesRouting.DeleteNotifications(notificationsToDelete));
        }

        public async Task<List<Scan>> GetSomeScansWebserver(List<int> excludedScans)
        {
            // The excluded scan ids go to the routing helper; the reply array is parsed into
            // scans, with parse failures raised as MalformedJsonException.
            return ParseDataFromJson.JsonToCollection<Scan>(await _httpWebClient.RunHttpRequest(WebServicesRouting.GetSomeScansWebserver(excludedScans))).ToList();
        }
    }
}
