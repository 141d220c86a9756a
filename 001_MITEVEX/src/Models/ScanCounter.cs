/*
 * Counts scans by method (quickscan, camera, manual), with a date and a count of scanned
 * instruments. It is stored in SQLite and serialized opt-in to JSON.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace MITEVEX.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ScanCounter
    {
        /// <summary>
        /// The local key and CreatedOffline have no JSON attributes, so opt-in serialization keeps
        /// them on the device.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }

        [JsonProperty(PropertyName = "quickscan_usage")]
        public int QuicksanUsage { get; set; }

        [JsonProperty(PropertyName = "camera_usage")]
        public int CameraUsage { get; set; }

        [JsonProperty(PropertyName = "manual_usage")]
        public int ManualUsage { get; set; }

        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "count_scanned_instruments")]
        public int CountScannedInstruments { get; set; }

        public Boolean CreatedOffline { get; set; }
    }
}
