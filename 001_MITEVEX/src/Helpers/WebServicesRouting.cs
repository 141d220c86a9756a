/*
 * Builds the HttpRequest objects that the client sends to its REST API. Every address is a path
 * chained by string concatenation from one server root. Each builder method pairs an address with
 * an HTTP method string and, for writes, a JSON body. Bodies are either built field by field with
 * JObject or serialized whole with JsonConvert. The class keeps no state beyond the readonly root,
 * so each call returns a fresh request and the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using MITEVEX.Constants;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Type = MITEVEX.Models.InterventionRequest.Type;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// Static address table plus request factories; nothing here sends a request, callers pass the
    /// returned HttpRequest on to whatever performs the network call.
    /// </summary>
    public class WebServicesRouting
    {
        /// <summary>
        /// Read once, when the type is first initialized, so changing
        /// EnvironmentConstants.SERVER_URL afterwards does not move the addresses below.
        /// </summary>
        public static readonly string ServerURI = EnvironmentConstants.SERVER_URL;

        /// <summary>
        /// The addresses are properties, not fields, so each read rebuilds the string from its
        /// parent. For example, InstrumentsByBarcodeURI resolves to ServerURI +
        /// "/api/instruments/barcode".
        /// </summary>
        public static string ApiURI { get { return ServerURI + "/api"; } }
        public static string InstrumentsURI { get { return ApiURI + "/instruments"; } }
        public static string InstrumentsByBarcodeURI { get { return InstrumentsURI + "/barcode";} }

        public static string FavoriteUri { get { return InstrumentsURI + "/favorite"; } }
        public static string FavoriteSyncUri { get { return InstrumentsURI + "/favorite/sync"; } }
        public static string InstrumentMyURI { get { return InstrumentsURI + "/my"; } }
        public static string InstrumentListUpdateURI { get { return InstrumentsURI + "/list-update"; } }
        public static string InstrumentFromMarquagesURI { get { return InstrumentsURI + "/list-from-marquages"; } }
        public static string InstrumentLastVersionURI { get { return InstrumentsURI + "/last-version"; } }
        /// <summary>
        /// This group sits under "/api/update", not under "/api/instruments", even though the names
        /// speak of instruments.
        /// </summary>
        public static string InstrumentsUpdatesURI { get { return ApiURI + "/update";}}
        /// <summary>
        /// Same string as InstrumentsByBarcodeURI. GetInstrumentByMarquageHttpRequest reads it with
        /// GET and an extra path segment, while UpdateInstrumentsByMarquageHttpRequest uses the
        /// bare address with PUT.
        /// </summary>
        public static string InstrumentsUpdateByMarquageURI { get { return InstrumentsByBarcodeURI;}}
        public static string InstrumentsUpdatePushURI { get { return InstrumentsUpdatesURI + "/sync/push";}}

        public static string ApiUserURI { get { return ApiURI + "/users"; } }
        public static string UserInfoURI { get { return ApiUserURI + "/my-info"; } }
        public static string UserInfosFromNameURI { get { return ApiUserURI + "/infos/fromName"; } }
        public static string AccessTokenByLoginURI { get { return ApiUserURI + "/login"; } }
        /// <summary>
        /// Keeps its trailing slash, so PostAccessTokenRefreshedHttpRequest posts to
        /// ".../users/access-token/refresh/".
        /// </summary>
        public static string AccessTokenRefreshedURI { get { return ApiUserURI + "/access-token/refresh/"; } }

       	public static string ApiConnectionURI { get { return ApiURI + "/connection"; } }
        /// <summary>
        /// "__PARAM__" is a literal placeholder that PostLogoutUser replaces with the connection
        /// id. Reading this property directly yields an address that still contains the
        /// placeholder.
        /// </summary>
        public static string UserLogoutURI { get { return ApiConnectionURI + "/__PARAM__/logout"; } }
        public static string LastConnectionURI { get { return ApiConnectionURI + "/last"; } }
        public static string SyncConnectionURI { get { return ApiConnectionURI + "/sync"; } }
        
        public static string ApiUtilizationURI { get { return ApiURI + "/utilization"; } }
        /// <summary>
        /// Same placeholder scheme as UserLogoutURI, filled in by PostEndCurrentUtilization with
        /// the utilization id.
        /// </summary>
        public static string EndUtilizationURI { get { return ApiUtilizationURI + "/__PARAM__/end"; } }
        public static string LastUtilizationURI { get { return ApiUtilizationURI + "/last"; } }
        /// <summary>
        /// The trailing slash is part of the address PostUtilization posts to, giving
        /// ".../api/utilization/".
        /// </summary>
        public static string PostUtilizationURI { get { return ApiUtilizationURI + "/"; } }


        public static string ApiScanURI { get { return ApiURI + "/scans"; } }
        public static string ScanCounterURI { get {return ApiScanURI + "/ratio";}}
        public static string ScanCounterUpdateURI { get {return ApiScanURI + "/counter";}}
        public static string InsertManyScanUri { get { return ApiScanURI + "/many"; } }
        /// <summary>
        /// Used with POST by GetSomeScansWebserver, because the ids to exclude travel in the body.
        /// </summary>
        public static string FetchScans {get { return ApiScanURI + "/fetch";}}

        public static string ApiInterventionsURI { get { return ApiURI + "/interventions"; } }
        public static string ApiInterventionRequestURI { get { return ApiURI + "/intervention-requests"; } }
        public static string ElligiblesInstrumentsMarquagesURI { get { return ApiInterventionRequestURI + "/elligibles-instruments"; } }
        /// <summary>
        /// Nested one level under the eligible-instruments address, so both take the same query
        /// pieces through _buildQueryString.
        /// </summary>
        public static string InterventionRequestEligibleInstrumentCount { get { return ApiInterventionRequestURI + "/elligibles-instruments/count"; } }
        public static string UnelligiblesInstrumentsMarquagesURI { get { return ApiInterventionRequestURI + "/unelligibles-instruments"; } }
        public static string InterventionRequestTypeURI { get { return ApiInterventionRequestURI + "/configuration/intervention-types"; } }
        public static string InsertManyInterventionRequestsURI { get { return ApiInterventionRequestURI + "/many"; } }
        public static string InterventionRequestServiceLocationsURI { get { return ApiInterventionRequestURI + "/locations"; } }
        public static string InterventionRequestProvidersTypesURI { get { return ApiInterventionRequestURI + "/provider-types"; } }
        public static string InterventionRequestInternalProvidersURI { get { return ApiInterventionRequestURI + "/configuration/internal-recipients"; } }
        public static string InterventionRequestExternalProvidersURI { get { return ApiInterventionRequestURI + "/configuration/external-recipients"; } }
        public static string InterventionRequestSendersURI { get { return ApiInterventionRequestURI + "/senders"; } }
        public static string InterventionRequestCarrierModesURI { get { return ApiInterventionRequestURI + "/carrier-modes"; } }
        public static string InterventionRequestCarriersURI { get { return ApiInterventionRequestURI + "/carriers"; } }
        public static string InterventionRequestProviderDetailURI { get { return ApiInterventionRequestURI + "/external-provider-details"; } }

        
        public static string ApiFeedbacksURI { get { return ApiURI + "/feedbacks"; } }
        public static string FeedbacksMyURI { get { return ApiFeedbacksURI + "/my"; } }

        public static string VersionCheckURI { get { return ApiURI + "/version/check"; } }

        public static string ApiPreferencesURI { get { return ApiURI + "/preferences"; } }
        public static string PreferencesInterventionURI { get { return ApiPreferencesURI + "/interventions"; } }

        public static string ApiBugURI { get { return ApiURI + "/bugs"; } }

        // Instrument notifications
        public static string InstrumentNotificationURI { get { return ApiURI + "/instrument-notification"; } }
        /// <summary>
        /// Reached with GET by FetchNotifications to list the current user's notifications.
        /// </summary>
        public static string FetchNotificationUri { get { return InstrumentNotificationURI + "/my"; } }
        /// <summary>
        /// Reached with DELETE by DeleteNotifications, which carries the ids to remove in the body.
        /// </summary>
        public static string DeleteNotificatiosnUri { get { return InstrumentNotificationURI + "/many"; } }

        /// <summary>
        /// Puts the escaped marquage in the path and narrows the search with a "type" query only
        /// when a single barcode kind is asked for.
        /// </summary>
        public static HttpRequest GetInstrumentByMarquageHttpRequest(string marquage, ScanService.BarcodeTypeToSearch barcodeType)
        {
            var urlBuilder = new StringBuilder(InstrumentsByBarcodeURI);

            // Escaping keeps a marquage containing "/", "?", "#" or spaces as one path segment
            // instead of splitting or truncating the address.
            urlBuilder.Append("/").Append(Uri.EscapeDataString(marquage));
            // All adds no query, so the server gets no type filter.
            if (barcodeType != ScanService.BarcodeTypeToSearch.All)
            {
                urlBuilder.Append("?type=");
                // IdCris gives "?type=idcris"; any other non-All value gives "?type=marquage". For
                // example, marquage "A 1" with IdCris builds ".../barcode/A%201?type=idcris".
                urlBuilder.Append(barcodeType.Equals(ScanService.BarcodeTypeToSearch.IdCris) ? "idcris" : "marquage");
            }
            return new HttpRequest(
                urlBuilder.ToString(),
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Plain GET with no body for the current user's feedbacks.
        /// </summary>
        public static HttpRequest GetFeedbacksHttpRequest()
        {
            return new HttpRequest(
                FeedbacksMyURI,
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Posts the credentials together with device id and app version as one compact JSON object
        /// to the login address.
        /// </summary>
        public static HttpRequest GetAccessTokenByLoginHttpRequest(string login, string password, string deviceId, string appversion)
        {
            var request = new HttpRequest(
                AccessTokenByLoginURI,
                HttpMethod.Post.Method);
            var httpBodyContent = new JObject();
            httpBodyContent.Add("login", login);
            httpBodyContent.Add("password", password);
            httpBodyContent.Add("deviceid", deviceId);
            httpBodyContent.Add("appversion", appversion);

            // Formatting.None writes the JSON on a single line with no indentation, the same
            // serialization every hand-built body in this class uses.
            var content = new HttpContent(httpBodyContent.ToString(Formatting.None), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// The only builder here that attaches a token itself. The header format is left to
        /// HttpRequest.AddAuthorizationHeader.
        /// </summary>
        public static HttpRequest GetUserInfoHttpRequest(string token)
        {
            var request = new HttpRequest(UserInfoURI, HttpMethod.Get.Method);
            request.AddAuthorizationHeader(token);

            return request;
        }

        public static HttpRequest GetUserInfosFromNameHttpRequest(string lastName, string firstName)
        {
            // The names are escaped, so a "/", "?", "#" or a space is matched as text.
            return new HttpRequest(
                UserInfosFromNameURI + "/" + Uri.EscapeDataString(lastName) + "/" + Uri.EscapeDataString(firstName),
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Plain GET for the last connection record.
        /// </summary>
        public static HttpRequest GetLastConnection()
        {
            return new HttpRequest(LastConnectionURI, HttpMethod.Get.Method);
        }

        /// <summary>
        /// Plain GET for the last utilization record.
        /// </summary>
        public static HttpRequest GetLastUtilization()
        {
            return new HttpRequest(LastUtilizationURI, HttpMethod.Get.Method);
        }

        /// <summary>
        /// The caller's parameters are appended unchanged by _buildQueryString, so each entry must
        /// already be a "key=value" piece.
        /// </summary>
        public static HttpRequest GetElligiblesInstrumentsMarquagesRequest(List<string> queryStringParameters)
        {
            return new HttpRequest(
                _buildQueryString(ElligiblesInstrumentsMarquagesURI, queryStringParameters),
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Plain GET with no parameters, unlike its eligible counterpart.
        /// </summary>
        public static HttpRequest GetUnelligiblesInstrumentsMarquagesRequest()
        {
            return new HttpRequest(UnelligiblesInstrumentsMarquagesURI, HttpMethod.Get.Method);
        }

        /// <summary>
        /// The intervention types come from the configuration sub-path of the intervention-request
        /// API.
        /// </summary>
        public static HttpRequest GetInterventionRequestTypes()
        {
            return new HttpRequest(
                InterventionRequestTypeURI,
                HttpMethod.Get.Method);
        }
        
        public static HttpRequest GetInterventionRequestServiceLocations()
        {
            return new HttpRequest(
                InterventionRequestServiceLocationsURI,
                HttpMethod.Get.Method);
        }

        public static HttpRequest GetInterventionRequestProvidersTypes()
        {
            return new HttpRequest(
                InterventionRequestProvidersTypesURI,
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Internal and external recipients are read from separate configuration addresses and need
        /// two calls.
        /// </summary>
        public static HttpRequest GetInterventionRequestInternalProviders()
        {
            return new HttpRequest(
                InterventionRequestInternalProvidersURI,
                HttpMethod.Get.Method);
        }

        public static HttpRequest GetInterventionRequestExternalProviders()
        {
            return new HttpRequest(
                InterventionRequestExternalProvidersURI,
                HttpMethod.Get.Method);
        }

        public static HttpRequest GetInterventionRequestSenders()
        {
            return new HttpRequest(
                InterventionRequestSendersURI,
                HttpMethod.Get.Method);
        }

        public static HttpRequest GetInterventionRequestCarrierModes()
        {
            return new HttpRequest(
                InterventionRequestCarrierModesURI,
                HttpMethod.Get.Method);
        }

        public static HttpRequest GetInterventionRequestCarriers()
        {
            return new HttpRequest(
                InterventionRequestCarriersURI,
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// The int id becomes the last path segment, so providerId 12 yields
        /// ".../external-provider-details/12".
        /// </summary>
        public static HttpRequest GetInterventionRequestProviderDetail(int providerId)
        {
            return new HttpRequest(
                InterventionRequestProviderDetailURI + "/" + providerId, HttpMethod.Get.Method);
        }

        /// <summary>
        /// GET on the same favorite address that CreateFavorite and RemoveFavorite use with POST
        /// and DELETE.
        /// </summary>
        public static HttpRequest GetAllFavorites()
        {
            return new HttpRequest(FavoriteUri, HttpMethod.Get.Method);
        }

        /// <summary>
        /// Sends both the refresh token and the expiring access token under the snake_case keys
        /// "refresh_token" and "old_access_token".
        /// </summary>
        public static HttpRequest PostAccessTokenRefreshedHttpRequest(string refreshToken, string oldToken)
        {
            var request = new HttpRequest(
                AccessTokenRefreshedURI,
                HttpMethod.Post.Method);
            var httpBodyContent = new JObject();
            httpBodyContent.Add("refresh_token", refreshToken);
            httpBodyContent.Add("old_access_token", oldToken);

            var content = new HttpContent(httpBodyContent.ToString(Formatting.None), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Builds one POST that records a batch of interventions. Instrument fields are also
        /// updated only when a non-empty location map is given.
        /// </summary>
        public static HttpRequest CreateManyInterventionsHttpRequest(
            List<Intervention> interventions,
            Dictionary<string, string> location)
        {
            // Null and empty maps both count as no update, so neither the query flag nor
            // "updateFields" is emitted.
            var updateInstrument = location != null && location.Count > 0;

            var uri = ApiInterventionsURI;
            if (updateInstrument)
            {
                // The flag carries no value: the address becomes
                // ".../api/interventions?updateInstruments".
                uri += "?updateInstruments";
            }

            var request = new HttpRequest(uri, HttpMethod.Post.Method);
            var httpBodyContent = new JObject();

            var instrumentContents = new JArray();
            // One {"marquage", "status"} entry per intervention, in list order, taking status from
            // ResultingStatus.
            foreach (var intervention in interventions)
            {
                var instrumentContent = new JObject();
                instrumentContent.Add("marquage", intervention.Marquage);
                instrumentContent.Add("status", intervention.ResultingStatus);
                instrumentContents.Add(instrumentContent);
            }

            // The batch status is always the literal "NEW". Only the first intervention's Comment
            // becomes the shared "generalComments", and comments on later items are not sent. An
            // empty list makes ElementAt(0) throw ArgumentOutOfRangeException before any request
            // is returned.
            httpBodyContent.Add("status", "NEW");
            httpBodyContent.Add("generalComments", interventions.ElementAt(0).Comment);
            httpBodyContent.Add("instruments", instrumentContents);

            if (updateInstrument)
            {
                var updateFieldsContent = new JObject();
                
                // Each map entry is copied as a string property. Dictionary keys are unique, so
                // JObject.Add cannot hit a duplicate name here. For example, {"localisation":
                // "B2"} becomes "updateFields":{"localisation":"B2"}.
                foreach (var item in location)
                {
                    updateFieldsContent.Add(item.Key, item.Value);
                }
                httpBodyContent.Add("updateFields", updateFieldsContent);
            }

            var content = new HttpContent(httpBodyContent.ToString(Formatting.None), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Fills the "__PARAM__" placeholder, so connectionId 42 posts with no body to
        /// ".../api/connection/42/logout".
        /// </summary>
        public static HttpRequest PostLogoutUser(int connectionId)
        {
            return new HttpRequest(UserLogoutURI.Replace("__PARAM__", connectionId.ToString()), HttpMethod.Post.Method);
		}

       	/// <summary>
       	/// Same placeholder substitution, so utilizationId 7 posts to ".../api/utilization/7/end".
       	/// </summary>
       	public static HttpRequest PostEndCurrentUtilization(int utilizationId)
        {
            return new HttpRequest(EndUtilizationURI.Replace("__PARAM__", utilizationId.ToString()),
                HttpMethod.Post.Method);
		}

        /// <summary>
        /// Wraps the serialized connections in an object under "connections" rather than posting a
        /// bare array.
        /// </summary>
        public static HttpRequest PostConnections(IEnumerable<Connection> connections)
        {
            var request = new HttpRequest(SyncConnectionURI, HttpMethod.Post.Method);
            
            var data = new JObject();
            // JArray.FromObject serializes each Connection with Json.NET's default settings, so
            // property names and attributes on Connection decide the JSON keys.
            var connectionsJsonArray = JArray.FromObject(connections);
            
            data.Add("connections", connectionsJsonArray);
            
            var content = new HttpContent(data.ToString(Formatting.None), "application/json");
            request.Content = content;
            
            return request;
        }

		/// <summary>
		/// Opens a utilization by posting its start time with an explicit null "end".
		/// </summary>
		public static HttpRequest PostUtilization(DateTime beginning)
        {
            var request = new HttpRequest(PostUtilizationURI, HttpMethod.Post.Method);
            
            var httpBodyContent = new JObject();
            // The DateTime is stored as a JSON date value and written in Json.NET's default ISO
            // 8601 form when the body is serialized.
            httpBodyContent.Add("beginning", beginning);
            httpBodyContent.Add("end", null);
            
            var content = new HttpContent(httpBodyContent.ToString(Formatting.None), "application/json");
            request.Content = content;
            
            return request;
        }

		/// <summary>
		/// Serializes the whole Feedback with JsonConvert's default settings. Any serialization
		/// exception is thrown again to the caller.
		/// </summary>
		public static HttpRequest CreateFeedbackHttpRequest(Feedback feedback)
        {
            try
            {
                var request = new HttpRequest(
                ApiFeedbacksURI,
                HttpMethod.Post.Method);

                var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(feedback), "application/json");
                request.Content = content;

                return request;
            } 
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same query building as GetElligiblesInstrumentsMarquagesRequest, but aimed at the count
        /// address.
        /// </summary>
        public static HttpRequest GetEligibleInstrumentsCount(List<string> queryStringParameters)
        {
            return new HttpRequest(
                _buildQueryString(InterventionRequestEligibleInstrumentCount, queryStringParameters),
                HttpMethod.Get.Method);
        }

        /// <summary>
        /// Appends "?" only when at least one parameter exists, then each piece unchanged followed
        /// by "&amp;". For example, ["a=1","b=2"] yields "uri?a=1&amp;b=2&amp;", while an empty
        /// list returns uri as is. Pieces are not escaped, and a null list throws on Count.
        /// </summary>
        static string _buildQueryString(string uri, List<string> queryStringParameters)
        {
            var urlBuilder = new StringBuilder(uri);
            if (queryStringParameters.Count > 0)
            {
                urlBuilder.Append("?");
            }
            foreach (var param in queryStringParameters)
            {
                urlBuilder.Append(param).Append("&");
            }
            return urlBuilder.ToString();
        }

        /// <summary>
        /// The version string is appended without escaping, so it must already be valid in a query,
        /// e.g. "1.4.2" gives "?version=1.4.2".
        /// </summary>
        internal static HttpRequest CheckAppVersion(string appversion)
        {
            var urlBuilder = new StringBuilder(VersionCheckURI);
            urlBuilder.Append("?").Append("version=").Append(appversion);

            return new HttpRequest(urlBuilder.ToString(), HttpMethod.Get.Method);
        }

        /// <summary>
        /// Sends the timestamp as a plain number in the query, e.g. 1700000000 gives
        /// ".../list-update?timestamp=1700000000".
        /// </summary>
        internal static HttpRequest GetMarquageInstrumentsToUpdate(long timestamp)
        {
            var urlBuilder = new StringBuilder(InstrumentListUpdateURI);
            urlBuilder.Append("?").Append("timestamp=").Append(timestamp);

            return new HttpRequest(urlBuilder.ToString(), HttpMethod.Get.Method);
        }

        /// <summary>
        /// Despite the Get prefix this is a POST, because the marquage list travels as a JSON array
        /// body, e.g. ["A1","B2"].
        /// </summary>
        internal static HttpRequest GetListOfInstrumentFromMarquage(List<string> listOfMarquage)
        {
            var request = new HttpRequest(
                InstrumentFromMarquagesURI,
                HttpMethod.Post.Method);
            var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(listOfMarquage), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Plain GET for the current user's instruments.
        /// </summary>
        public static HttpRequest GetAllMarquageForUser()
        {
            return new HttpRequest(InstrumentMyURI, HttpMethod.Get.Method);
        }

        /// <summary>
        /// Posts one scan serialized whole. CreateManyScansHttpRequest does the same for a batch at
        /// its own address.
        /// </summary>
        public static HttpRequest CreateScanHttpRequest(Scan scan)
        {
            var request = new HttpRequest(ApiScanURI, HttpMethod.Post.Method);
            var content = new HttpContent(JsonConvert.SerializeObject(scan), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// The enumerable is serialized as one JSON array, so an empty sequence sends "[]".
        /// </summary>
        public static HttpRequest CreateManyScansHttpRequest(IEnumerable<Scan> scans)
        {
            var request = new HttpRequest(InsertManyScanUri, HttpMethod.Post.Method);
            var content = new HttpContent(JsonConvert.SerializeObject(scans), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Removing and adding a favorite share one address and one body. Only the HTTP method
        /// tells the server which action is meant.
        /// </summary>
        internal static HttpRequest RemoveFavorite(string instrumentId)
        {
            return _createHttpRequestForFavorite(instrumentId, HttpMethod.Delete.Method);
        }

        internal static HttpRequest CreateFavorite(string instrumentId)
        {
            return _createHttpRequestForFavorite(instrumentId, HttpMethod.Post.Method);
        }

        internal static HttpRequest FetchNotifications()
		{
            return new HttpRequest(FetchNotificationUri, HttpMethod.Get.Method);
		}

        /// <summary>
        /// Sends a DELETE whose body is a JSON array of the notifications' ServerId values.
        /// </summary>
        internal static HttpRequest DeleteNotifications(List<InstrumentNotifications> notificationsToDelete)
		{
            var request = new HttpRequest(DeleteNotificatiosnUri, HttpMethod.Delete.Method);
            // Select is lazy. The projection runs once, while the loop below walks it.
            var notificationsIds = notificationsToDelete.Select(n => n.ServerId);

            var notificationsAsJsonArray = new JArray();

            foreach (var id in notificationsIds)
			{
                notificationsAsJsonArray.Add(id);
			}

            var content = new HttpContent(notificationsAsJsonArray.ToString(Formatting.None), "application/json");
            request.Content = content;

            return request;
		}

        /// <summary>
        /// The parameter is sent under the key "marquage" as {"marquage": instrumentId}, whatever
        /// method the caller picked.
        /// </summary>
        static HttpRequest _createHttpRequestForFavorite(string instrumentId, string httpMethod)
        {
            var request = new HttpRequest(
                FavoriteUri,
                httpMethod);
            var httpBodyContent = new JObject();
            httpBodyContent.Add("marquage", instrumentId);

            var content = new HttpContent(httpBodyContent.ToString(Formatting.None), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// PUT with no body to ".../intervention-requests/{id}/expedition-date", e.g. id 7 gives
        /// ".../intervention-requests/7/expedition-date".
        /// </summary>
        internal static HttpRequest UpdateExpeditionDateToTodayAndGetPDFInterventionRequest(int id)
        {
            var urlBuilder = new StringBuilder(ApiInterventionRequestURI);
            urlBuilder.Append("/").Append(id.ToString()).Append("/expedition-date");

            return new HttpRequest(urlBuilder.ToString(), HttpMethod.Put.Method);
        }

        /// <summary>
        /// The caller's text becomes the body verbatim with a JSON content type. Nothing here
        /// checks that it parses as JSON.
        /// </summary>
        internal static HttpRequest CreateBug(string jsonContent)
        {
            var request = new HttpRequest(ApiBugURI, HttpMethod.Post.Method);
            var content = new HttpContent(jsonContent, "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Joins the marquages with commas into one unescaped query value. ["A1","B2"] gives
        /// "?marquages=A1,B2", and an empty list gives "?marquages=".
        /// </summary>
        internal static HttpRequest GetPelratoVersionOfInstruments(List<string> instruments)
        {
            var urlBuilder = new StringBuilder(InstrumentLastVersionURI);
            urlBuilder.Append("?marquages=").Append(string.Join(",", instruments.ToArray()));
            return new HttpRequest(urlBuilder.ToString(), HttpMethod.Get.Method);
        }

        /// <summary>
        /// The int id is the final path segment of the intervention-request address, with DELETE
        /// and no body.
        /// </summary>
        public static HttpRequest DeleteInterventionRequests(int id)
        {
            return new HttpRequest(
                ApiInterventionRequestURI + "/" + id, HttpMethod.Delete.Method);
        }


        /// <summary>
        /// GET on the bare intervention-request address, which CreateInterventionRequestHttpRequest
        /// also uses with POST.
        /// </summary>
        public static HttpRequest GetAllInterventionRequests()
        {
            return new HttpRequest(ApiInterventionRequestURI, HttpMethod.Get.Method);
		}

		/// <summary>
		/// The body text comes from the model's own GetJsonString rather than JsonConvert, so its
		/// shape is set by that model.
		/// </summary>
		public static HttpRequest CreateInterventionRequestHttpRequest(InterventionRequestModel interventionRequestModel)
		{
			try
			{
				var request = new HttpRequest(
				ApiInterventionRequestURI,
				HttpMethod.Post.Method);
				var content = new HttpContent(interventionRequestModel.GetJsonString(), "application/json");
				request.Content = content;
				return request;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

        /// <summary>
        /// POSTs the ids of scans to leave out as a JSON array, e.g. [3,5], to the fetch address.
        /// </summary>
        internal static HttpRequest GetSomeScansWebserver(List<int> excludedScans)
        {
            var request = new HttpRequest(
                FetchScans,
                HttpMethod.Post.Method);
            
            var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(excludedScans), "application/json");
            request.Content = content;

            return request;
        }

        /// <summary>
        /// Serializes the whole sequence with JsonConvert into a single JSON array posted to the
        /// batch address.
        /// </summary>
        public static HttpRequest CreateManyInterventionRequestsHttpRequest(IEnumerable<InterventionRequestModel> interventionRequests)
        {
            try
            {
                var request = new HttpRequest(
                    InsertManyInterventionRequestsURI,
                    HttpMethod.Post.Method);
                var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(interventionRequests), "application/json");
                request.Content = content;
                return request;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Creates a preference by posting the model serialized whole with default settings.
        /// </summary>
        public static HttpRequest CreatePreferenceInterventionHttpRequest(PreferencesInterventionRequest preferenceIntervention)
        {
            try
            {
                var request = new HttpRequest(
                    PreferencesInterventionURI,
                    HttpMethod.Post.Method);
                var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(preferenceIntervention), "application/json");
                request.Content = content;
                return request;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// PUT body is {"name": oldName, "preferencesData": {...}}, so the name before the change
        /// travels beside the data that carries the current SaveName.
        /// </summary>
        public static HttpRequest UpdatePreferenceInterventionHttpRequest(PreferencesInterventionRequest preferenceIntervention, string oldName)
        {
            try
            {
                var request = new HttpRequest(
                    PreferencesInterventionURI,
                    HttpMethod.Put.Method);

                var content = new JObject();

                // The seventeen camelCase keys are written by hand, so a property added to
                // PreferencesInterventionRequest is not sent unless it is also added here.
                var data = new JObject();
                data.Add("carrierID", preferenceIntervention.CarrierID);
                data.Add("carrierMode", preferenceIntervention.CarrierMode);
                data.Add("interventionTypeID", preferenceIntervention.InterventionTypeID);
                data.Add("locationTypeID", preferenceIntervention.LocationTypeID);
                data.Add("saveName", preferenceIntervention.SaveName);
                data.Add("senderAddress", preferenceIntervention.SenderAddress);
                data.Add("senderEmail", preferenceIntervention.SenderEmail);
                data.Add("senderFax", preferenceIntervention.SenderFax);
                data.Add("senderID", preferenceIntervention.SenderID);
                data.Add("senderPhone", preferenceIntervention.SenderPhone);
                data.Add("supplierAddress", preferenceIntervention.SupplierAddress);
                data.Add("supplierEmail", preferenceIntervention.SupplierEmail);
                data.Add("supplierFax", preferenceIntervention.SupplierFax);
                data.Add("supplierID", preferenceIntervention.SupplierID);
                data.Add("supplierName", preferenceIntervention.SupplierName);
                data.Add("supplierPhone", preferenceIntervention.SupplierPhone);
                data.Add("supplierType", preferenceIntervention.SupplierType);

                content.Add("name", oldName);
                content.Add("preferencesData", data);

                var contentJson = new HttpContent(content.ToString(Newtonsoft.Json.Formatting.None), "application/json");
                request.Content = contentJson;
                return request;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// DELETE that carries the serialized model as its body instead of an id in the path.
        /// </summary>
        public static HttpRequest DeletePreferenceInterventionHttpRequest(PreferencesInterventionRequest preferenceIntervention)
        {
            try
            {
                var request = new HttpRequest(
                    PreferencesInterventionURI,
                    HttpMethod.Delete.Method);
                var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(preferenceIntervention), "application/json");
                request.Content = content;
                return request;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Puts the type id, then the login, as path segments:
        /// ".../preferences/interventions/{type.Id}/{user.Login}". The login is not escaped, and a
        /// null user or type throws before any request exists.
        /// </summary>
        public static HttpRequest GetAllPreferencesInterventionHttpRequest(User user, Type type)
        {
            try
            {
                return new HttpRequest(
                    PreferencesInterventionURI + "/" + type.Id + "/" + user.Login,
                    HttpMethod.Get.Method);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Posts the complete list of favorite marquages as a JSON array to the sync address.
        /// </summary>
        public static HttpRequest SendFavorites(List<string> favoritesMarquages)
		{
            var request = new HttpRequest(
                FavoriteSyncUri,
                HttpMethod.Post.Method);
            var content = new HttpContent(Newtonsoft.Json.JsonConvert.SerializeObject(favoritesMarquages), "application/json");
            request.Content = content;

            return request;
		}

        /// <summary>
        /// The caller's JSON string is posted verbatim to ".../api/update/sync/push".
        /// </summary>
        public static HttpRequest PushInstrumentsUpdates(string jsonString)
		{
            var request = new HttpRequest(
                InstrumentsUpdatePushURI,
                HttpMethod.Post.Method);
            var content = new HttpContent(jsonString, "application/json");
            request.Content = content;

            return request;
		}

        /// <summary>
        /// Builds one PUT that applies the same field patch to every listed marquage.
        /// </summary>
        public static HttpRequest UpdateInstrumentsByMarquageHttpRequest(string login, 
                                                                         IList<string> marquages, 
                                                                         Instrument instrument)
		{
            var request = new HttpRequest(InstrumentsUpdateByMarquageURI, HttpMethod.Put.Method);

            var content = new JObject();

            var instrumentIds = new JArray();
            // The marquages are copied in the order the list gives them.
            foreach (var marquage in marquages)
			{
                instrumentIds.Add(marquage);
			}

            var patch = new JObject();

            // Only non-null fields enter the patch, so unset fields are left out instead of being
            // sent as null. If only Localisation is set, the patch is {"localisation": ...}; if
            // both are null it is {}.
            if (instrument.Utilisateur != null)
			{
                patch.Add("utilisateur", instrument.Utilisateur);
			}

            if (instrument.Localisation != null)
            {
                patch.Add("localisation", instrument.Localisation);
            }

            // The body pairs the target list with the patch under "instrumentsToUpdateMarquage"
            // and "instrumentsToUpdateFields".
            content.Add("instrumentsToUpdateMarquage", instrumentIds);
            content.Add("instrumentsToUpdateFields", patch);

            var contentJson = new HttpContent(content.ToString(Newtonsoft.Json.Formatting.None), "application/json");
            request.Content = contentJson;

            return request;
		}

        public static HttpRequest UpdateScanCounterHttpRequest(int scanId, ScanCounter newScanCounter)
        {
            // Posts "scanId" plus "scanCounterData" to the scans' counter address.
            var request = new HttpRequest(
                ScanCounterUpdateURI,
                HttpMethod.Post.Method);
            
            var content = new JObject();

            // The three counters go under snake_case keys: QuicksanUsage becomes
            // "quickscan_usage", and so on for the camera and manual counts.
            var data = new JObject();
            data.Add("quickscan_usage", newScanCounter.QuicksanUsage);
            data.Add("camera_usage", newScanCounter.CameraUsage);
            data.Add("manual_usage", newScanCounter.ManualUsage);

            content.Add("scanId", scanId);
            content.Add("scanCounterData", data);

            var contentjson = new HttpContent(content.ToString(Newtonsoft.Json.Formatting.None), "application/json");
            request.Content = contentjson;

            return request;
        }
    }
}
