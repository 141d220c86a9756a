/*
 * Holds one device connection session, mapped both to a local SQLite row and to server JSON.
 * Serialization is opt-in, so only annotated members go into JSON, and the local Id and
 * CreatedOffline stay on the device.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace MITEVEX.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Connection
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }

        [JsonProperty(PropertyName = "connectionHour")]
        public DateTime ConnectionHour { get; set; }

        /// <summary>
        /// With Include handling, a missing disconnection time is written as an explicit null
        /// instead of being dropped.
        /// </summary>
        [JsonProperty(PropertyName = "deconnectionHour", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
        public DateTime? DeconnectionHour { get; set; }

        [JsonProperty(PropertyName = "deviceIdentifier")]
        public string DeviceIdentifier { get; set; }

        [JsonProperty(PropertyName = "lastOperation", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
        public DateTime? LastOperation { get; set; }

        public Boolean CreatedOffline { get; set; }

        /// <summary>
        /// Only reads and inserts cascade: loading or inserting with children brings the
        /// utilizations along, but updates and deletes do not.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        [JsonProperty(PropertyName = "utilizations")]
        public List<Utilization> Utilizations { get; set; }
    }
}
