/*
 * Turns JSON response text into model objects with Newtonsoft.Json. Most methods first parse the
 * text as a JObject or JArray, which enforces the top-level shape, then deserialize the
 * re-serialized token into the target type. The array helpers deserialize element by element into
 * a Collection. Failures propagate as Newtonsoft or cast exceptions, except in JsonToCollection,
 * which turns any failure into MalformedJsonException.
 */
using MITEVEX.Exceptions;
using MITEVEX.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MITEVEX.Helpers
{
    public static class ParseDataFromJson
    {

        /// <summary>
        /// Each array element must be a JSON object; a primitive or nested array element makes the
        /// foreach cast throw InvalidCastException. An empty array returns an empty collection.
        /// </summary>
        public static Collection<Instrument> JsonToInstruments(string jsonString)
        {
            try
            {
                JArray array = JArray.Parse(jsonString);
                Collection<Instrument> instruments = new Collection<Instrument>();

                foreach (JObject arrayElement in array)
                {
                    Instrument instrumentToAdd = JsonConvert.DeserializeObject<Instrument>(arrayElement.ToString());
                    instruments.Add(instrumentToAdd);
                }

                return instruments;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static Instrument JsonToInstrument(string jsonString)
        {
            try
            {
                // Parsing as a JObject first rejects top-level arrays and primitives before
                // deserialization.
                string jsonContent = JObject.Parse(jsonString).ToString();
                return JsonConvert.DeserializeObject<Instrument>(jsonContent);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads three counts and the marquage of each updatedInstruments entry. Example:
        /// {"toBeUpdated":3,"updated":2,"notUpdated":1,"updatedInstruments":[{"marquage":"A1"},{"marquage":"B2"}]}
        /// gives UpdateResult(3, 2, 1, ["A1", "B2"]).
        /// </summary>
        public static UpdateResult JsonToUpdateResult(string jsonString)
        {
            JObject resultJson = JObject.Parse(jsonString);

            int toBeUpdated = resultJson.Value<int>("toBeUpdated");
            int updated = resultJson.Value<int>("updated");
            int notUpdated = resultJson.Value<int>("notUpdated");

            var listMarquages = resultJson.Value<JArray>("updatedInstruments");
            var updatedInstrumentsMarquage = new List<String>();
            // A null or empty array leaves the list empty. An entry that is not an object throws
            // on the cast below.
            if (listMarquages != null && listMarquages.Count > 0)
            {
                foreach (var currentMarquage in listMarquages)
                {
                    JObject json = (JObject)currentMarquage;
                    updatedInstrumentsMarquage.Add(json.Value<string>("marquage"));
                }
            }
            return new UpdateResult(toBeUpdated, updated, notUpdated, updatedInstrumentsMarquage);
        }
        
        public static User JsonToUser(string jsonString)
        {
            return JsonConvert.DeserializeObject<User>(JObject.Parse(jsonString).ToString());
        }

        public static LoginToken JsonToAccessToken(string jsonString)
        {
            return JsonConvert.DeserializeObject<LoginToken>(JObject.Parse(jsonString).ToString());
        }

        /// <summary>
        /// Requires a JSON object at the top level, so T must be object-shaped, such as a model
        /// class or Dictionary&lt;string, string&gt;.
        /// </summary>
        public static T JsonStringToObject<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(JObject.Parse(jsonString).ToString());
        }

        public static Collection<T> JsonToCollection<T>(string jsonString)
        {
            try
            {
                JArray array = JArray.Parse(jsonString);
                Collection<T> collection = new Collection<T>();
                foreach (JObject arrayElement in array)
                {
                    var instance = JsonConvert.DeserializeObject<T>(arrayElement.ToString());
                    collection.Add(instance);
                }

                return collection; 
            }
            catch (Exception)
            {
                // The caught exception is not attached as the inner exception, so callers see only
                // this message, whether the cause was bad syntax, a non-object element or a type
                // mismatch.
                throw new MalformedJsonException("Malformed json in JsonToCollection<T>");
            }
        }

        public static WebserverError JsonToWebserverError(string jsonString)
        {
            return JsonConvert.DeserializeObject<WebserverError>(JObject.Parse(jsonString).ToString());
        }
        
        public static Connection JsonToConnection(string jsonStringResponse)
        {
            return JsonConvert.DeserializeObject<Connection>(JObject.Parse(jsonStringResponse).ToString());
        }

        public static Utilization JsonToUtilization(string jsonStringResponse)
        {
            return JsonConvert.DeserializeObject<Utilization>(JObject.Parse(jsonStringResponse).ToString());
        }

        public static Collection<string> JsonToStringArray(string jsonStringResponse)
        {
            // Requires a top-level JSON array whose elements deserialize as strings.
            return JsonConvert.DeserializeObject<Collection<string>>(JArray.Parse(jsonStringResponse).ToString());
        }

        /// <summary>
        /// Deserializes straight from the text with no pre-parse. The definition only supplies the
        /// anonymous type's shape; its values are not used.
        /// </summary>
        internal static T JsonToAnonymousType<T>(string jsonStringResponse, T definition)
        {
            return JsonConvert.DeserializeAnonymousType<T>(jsonStringResponse, definition);
        }
    }
}
