/*
 * Holds an intervention on an instrument named by its marking, with a resulting status and a
 * comment. It also builds the map of instrument fields to update.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace MITEVEX.Models
{
    public class Intervention
    {
        public const String UpdateUserInterventioField = "utilisateur";
        public const String UpdateLocationInterventioField = "localisation";

        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        /// <summary>
        /// With no JSON attribute and no opt-in, this property and the two Update properties
        /// serialize under their property names.
        /// </summary>
        public Boolean Inventaire { get; set; }

        [JsonProperty(PropertyName = "marquage")]
        public string Marquage { get; set; }

        [JsonProperty(PropertyName = "resultingStatus")]
        public string ResultingStatus { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }

        public string UpdateInstrumentUser { get; set; }

        public string UpdateInstrumentLocation { get; set; }


        /// <summary>
        /// Adds an entry only for a non-null, non-empty value, keyed by the class constants. For
        /// example, location "B12" with user "" gives only localisation: B12, and a whitespace-only
        /// value is kept.
        /// </summary>
        public static Dictionary<string, string> BuildUpdateFieldsDictionary(string location, string user)
        {
            var result = new Dictionary<string, string>();

            if (null != location && string.Empty != location)
            {
                result.Add(Intervention.UpdateLocationInterventioField, location);
            }
            if (null != user && string.Empty != user) {
                result.Add(Intervention.UpdateUserInterventioField, user);
            }

            return result;
        }
    }
}
