/*
 * Defines the instruments inside an instruments update and the per-instrument status attached to
 * each. In SQLite each child row points to its parent through a foreign key.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace MITEVEX.Models
{
    public class InstrumentAttr
    {
        public InstrumentAttr() { }

        /// <summary>
        /// Sets only the server id and the status child. The marking and foreign keys stay unset.
        /// </summary>
        public InstrumentAttr(int serverId, InstrumentInstrumentsUpdate instrumentInstrumentsUpdate)
        {
            this.ServerId = serverId;
            this.InstrumentInstrumentsUpdate = instrumentInstrumentsUpdate;
        }

        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        /// <summary>
        /// Points to the owning InstrumentsUpdate row, which its OneToMany Instruments list reads
        /// back.
        /// </summary>
        [ForeignKey(typeof(InstrumentsUpdate))]
        public int InstrumentsUpdateId { get; set; }
        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        [JsonProperty(PropertyName = "instruments_update_card_instruments")]
        public InstrumentInstrumentsUpdate InstrumentInstrumentsUpdate { get; set; }

        /// <summary>
        /// With no JSON attribute this serializes as Marquage. GetJsonToPush sends only this value
        /// for each instrument.
        /// </summary>
        public String Marquage { get; set; }
    }

    public class InstrumentInstrumentsUpdate
    {
        public InstrumentInstrumentsUpdate()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        [ForeignKey(typeof(InstrumentAttr))]
        public int InstrumentAttrId { get; set; }
        [JsonProperty(PropertyName = "status")]
        public String Status { get; set; }
    }
}
