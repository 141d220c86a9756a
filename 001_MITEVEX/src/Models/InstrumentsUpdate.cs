/*
 * Models a batch update of instruments that is stored in SQLite with its InstrumentAttr children
 * and pushed to the server as JSON. A new instance starts as NEW, with its creation time and an
 * empty list. Merge copies another update's content and sync fields onto this one, and the lookups
 * search the list by server id. GetJsonToPush builds the outgoing payload by hand.
 */
using MITEVEX.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace MITEVEX.Models
{
    public class InstrumentsUpdate : Synchronizable
    {
        /// <summary>
        /// The class is not opt-in, so unannotated public properties such as LocalId also serialize
        /// under their own names.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }
        [JsonProperty(PropertyName = "status")]
        public String Status { get; set; }
        [JsonProperty(PropertyName = "date")]
        public Double Date { get; set; }
        [JsonProperty(PropertyName = "utilisateur")]
        public String Utilisateur { get; set; }
        [JsonProperty(PropertyName = "localisation")]
        public String Localisation { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        [JsonProperty(PropertyName = "instruments")]
        public List<InstrumentAttr> Instruments { get; set; }

        /// <summary>
        /// Takes over the other list reference itself, not a copy. LocalId, ServerId and Date keep
        /// this object's values.
        /// </summary>
        public void Merge(InstrumentsUpdate instrumentsUpdate)
        {
            this.Instruments = instrumentsUpdate.Instruments;
            this.Localisation = instrumentsUpdate.Localisation;
            this.Status = instrumentsUpdate.Status;
            this.Utilisateur = instrumentsUpdate.Utilisateur;
            this.Sync_Deleted = instrumentsUpdate.Sync_Deleted;
            this.Sync_Sent = instrumentsUpdate.Sync_Sent;
            this.Sync_TimestampCreate = instrumentsUpdate.Sync_TimestampCreate;
            this.Sync_TimestampUpdate = instrumentsUpdate.Sync_TimestampUpdate;
            this.Sync_Updated = instrumentsUpdate.Sync_Updated;
        }

        public Boolean InstrumentIsIn(int instrumentServerId)
        {
            // Needs a non-null Instruments list, which Merge can replace. Returns true when any
            // entry has the given server id.
            return this.Instruments.Exists(i => i.ServerId == instrumentServerId);

        }

        public InstrumentAttr GetInstrumentAttr(int instrumentServerId)
        {
            // Returns the first match, or null when no entry has that server id.
            return this.Instruments.Find(i => i.ServerId == instrumentServerId);
        }

        /// <summary>
        /// The pushed payload differs from the attribute mapping: instruments go as bare marking
        /// strings, and the user comes from the given user's Login. Null localisation or
        /// utilisateur is omitted. loggedUser must not be null.
        /// </summary>
        public override JObject GetJsonToPush(User loggedUser)
        {
            var result = new JObject();
            result.Add("status", new JValue(this.Status));
            if (this.Localisation != null)
                result.Add("localisation", new JValue(this.Localisation));
            if (this.Utilisateur != null)
                result.Add("utilisateur", new JValue(this.Utilisateur));

            var userLogin = loggedUser.Login;
            var user = new JObject();
            user.Add("login", new JValue(userLogin));

            var instruments = new JArray();
            // Each instrument adds only its Marquage, so a null marking becomes a JSON null entry.
            // ServerId and Date are not sent.
            foreach (var instrument in Instruments)
            {
                instruments.Add(new JValue(instrument.Marquage));
            }

            // These keys come after the optional ones, giving the order status, localisation,
            // utilisateur, user, instruments.
            result.Add("user", user);
            result.Add("instruments", instruments);


            return result;
        }

        public InstrumentsUpdate()
        {
            this.Status = "NEW";
            // Multiplies the helper's Unix timestamp of the local clock by 1000. It is taken once,
            // at construction.
            this.Date = DateHelper.ConvertToUnixTimestamp(DateTime.Now) * 1000;
            this.Instruments = new List<InstrumentAttr>();
            this.Utilisateur = null;
            this.Localisation = null;
        }
    }
}
