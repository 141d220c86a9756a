/*
 * A usage period with a start and an optional end, linked to a Connection row. It is stored under
 * a local auto-increment key kept apart from the server id.
 */
using System;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;

namespace MITEVEX.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Utilization
	{
		/// <summary>
		/// Opt-in serialization leaves Id, CreatedOffline and ConnectionId out of JSON.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "id")]
		public int ServerId { get; set; }

		[JsonProperty(PropertyName = "beginning")]
		public DateTime Beginning { get; set; }

		[JsonProperty(PropertyName = "end")]
		public DateTime? End { get; set; }

		public bool CreatedOffline { get; set; }

		[ForeignKey(typeof(Connection))]
		public int ConnectionId { get; set; }
	}
}
