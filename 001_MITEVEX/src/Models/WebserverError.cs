/*
 * Maps a JSON error object with code, error, status and message keys, reading status as an integer
 * and the others as strings.
 */
using Newtonsoft.Json;

namespace MITEVEX.Models
{
    public class WebserverError
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
