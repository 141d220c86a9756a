using Newtonsoft.Json.Linq;

namespace MITEVEX.Models
{
    /// <summary>
    /// Base of the rows exchanged with the server. The Sync_* columns travel under their C# names;
    /// Sync_TimestampUpdate (epoch milliseconds) grows on every server change.
    /// </summary>
    public abstract class Synchronizable
    {
        public bool Sync_Deleted { get; set; }

        public bool Sync_Sent { get; set; }

        public bool Sync_Updated { get; set; }

        public long Sync_TimestampCreate { get; set; }

        public long Sync_TimestampUpdate { get; set; }

        /// <summary>
        /// The body sent for this row when it is pushed, or null when it is never pushed.
        /// </summary>
        public abstract JObject GetJsonToPush(User loggedUser);
    }
}
