/*
 * Instrument change notification that is both deserialized from JSON and stored in SQLite, keeping
 * a local autoincrement key apart from the server id. Equality and hashing use only the marking,
 * user login, field and old value, so two records of the same change compare equal whatever their
 * ids, creation time or deletion flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace MITEVEX.Models
{
    public class InstrumentNotifications
    {
        /// <summary>
        /// Local SQLite key; it has no JsonProperty, so the server's "id" lands in ServerId
        /// instead.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }

        [JsonProperty(PropertyName = "marquage")]
        public string Marquage{ get; set; }

        /// <summary>
        /// Loaded from the instrument whose key matches this row's Marquage value.
        /// </summary>
        [ManyToOne("Marquage", ReadOnly = true)]
        public Instrument Instrument {get;set;}

        [JsonProperty(PropertyName = "userLogin")]
        public string UserLogin { get;set;}

        [JsonProperty(PropertyName="created_at")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty(PropertyName="field")]
        public string Field { get; set; }

        [JsonProperty(PropertyName= "old_value")]
        public string OldValue { get; set; }

        public bool IsDeleted { get; set; }

        public override bool Equals(object obj)
        {
            var instrumentNotification = obj as InstrumentNotifications;
            return instrumentNotification != null 
                   && this.Marquage == instrumentNotification.Marquage
                   && this.UserLogin == instrumentNotification.UserLogin
                   && this.Field == instrumentNotification.Field
                   && this.OldValue == instrumentNotification.OldValue;
        }

        /// <summary>
        /// Combines the same four fields as Equals, so equal objects hash equally; EqualityComparer
        /// gives null strings a fixed hash and the multiplications wrap in C#'s default unchecked
        /// context.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1471102595;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Marquage);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserLogin);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Field);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OldValue);
            return hashCode;
        }
    }
}
