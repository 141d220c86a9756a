/*
 * JSON shape of a feedback entry; Id and Date are nullable and left out of the serialized object
 * when null, so a new entry can be sent with only its message.
 */
using System;
using Newtonsoft.Json;

namespace MITEVEX.Models
{
    public class Feedback
    {
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Date { get; set; }
    }
}
