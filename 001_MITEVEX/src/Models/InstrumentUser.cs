/*
 * SQLite link row joining a user id to an instrument key, with a Favorite flag per pair; the
 * instrument side is a string key, not an int.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace MITEVEX.Models
{
    public class InstrumentUser
    {
        #region Public members
        [ForeignKey(typeof(User))]
        public int UserId { get; set; }

        [ForeignKey(typeof(Instrument))]
        public string InstrumentId { get; set; }

        [Default(true, false)]
        public bool Favorite { get; set; }
        #endregion
    }
}
