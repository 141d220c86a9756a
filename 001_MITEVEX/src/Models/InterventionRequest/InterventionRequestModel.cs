/*
 * Four row types linked by SQLite-Net Extensions relations: the request owns one supplier part,
 * one dispatch part (which owns one coordinates part) and a list of instruments. Each child holds
 * its parent's LocalId in a foreign key. The same objects serialize straight to the server's JSON.
 * Opt-in serialization leaves out every LocalId and foreign key, so local bookkeeping never
 * reaches the server. Relations cascade only on read and insert, so children load and save with
 * the request; updates and deletes do not follow them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// An intervention request as sent to the server, kept locally (with its parts) while it waits
	/// to be sent. Only the JSON-named members are sent; the local keys are not.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestModel
	{
		/// <summary>
		/// Local row key only; the child rows point at it through their InterventionRequestModelId.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		[JsonProperty(PropertyName = "returnPDFDocument")]
		public bool ReturnPDFDocument { get; set; }

		/// <summary>
		/// Read and insert cascade through the extension library's with-children calls; an update
		/// or delete of the request leaves this row alone.
		/// </summary>
		[OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
		[JsonProperty(PropertyName = "supplierProperties")]
		public InterventionRequestSupplierProperties SupplierProperties { get; set; }

		[OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
		[JsonProperty(PropertyName = "dispatchProperties")]
		public InterventionRequestDispatchProperties DispatchProperties { get; set; }

		/// <summary>
		/// Each instrument row points back here through its InterventionRequestModelId, which is
		/// how the list is rebuilt on read.
		/// </summary>
		[OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
		[JsonProperty(PropertyName = "instruments")]
		public List<InterventionRequestIntrument> Instruments { get; set; }

		/// <summary>
		/// With opt-in serialization only the JsonProperty members are written, and the children
		/// are nested as objects and an array under their JSON names.
		/// </summary>
		public string GetJsonString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestSupplierProperties
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		/// <summary>
		/// Holds the LocalId of the owning request; it is not serialized.
		/// </summary>
		[ForeignKey(typeof(InterventionRequestModel))]
		public int InterventionRequestModelId { get; set; }

		[JsonProperty(PropertyName = "interventionTypeID")]
		public int InterventionTypeID { get; set; }

		[JsonProperty(PropertyName = "locationTypeID")]
		public int LocationTypeID { get; set; }

		/// <summary>
		/// The id of the InterventionProviderType.
		/// </summary>
		[JsonProperty(PropertyName = "supplierType")]
		public string SupplierType { get; set; }

		[JsonProperty(PropertyName = "supplierID")]
		public int SupplierID { get; set; }

		[JsonProperty(PropertyName = "recipientName")]
		public string RecipientName { get; set; }

		[JsonProperty(PropertyName = "address")]
		public string Address { get; set; }

		[JsonProperty(PropertyName = "phone")]
		public string Phone { get; set; }

		[JsonProperty(PropertyName = "fax")]
		public string Fax { get; set; }

		[JsonProperty(PropertyName = "email")]
		public string Email { get; set; }

		[JsonProperty(PropertyName = "remarks")]
		public string Remarks { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestDispatchProperties
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		[ForeignKey(typeof(InterventionRequestModel))]
		public int InterventionRequestModelId { get; set; }

		/// <summary>
		/// "now" or "later".
		/// </summary>
		[JsonProperty(PropertyName = "dispatchProjected")]
		public string DispatchProjected { get; set; }

		/// <summary>
		/// yyyy-MM-dd.
		/// </summary>
		[JsonProperty(PropertyName = "dispatchDateProjected")]
		public string DispatchDateProjected { get; set; }

		/// <summary>
		/// A second level of cascade: the coordinates belong to this dispatch part, not directly to
		/// the request.
		/// </summary>
		[OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
		[JsonProperty(PropertyName = "coordinates")]
		public InterventionRequestDispatchPropertiesCoordinates Coordinates { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestDispatchPropertiesCoordinates
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		/// <summary>
		/// Holds the LocalId of the owning dispatch part, not of the request.
		/// </summary>
		[ForeignKey(typeof(InterventionRequestDispatchProperties))]
		public int InterventionRequestDispatchPropertiesId { get; set; }

		[JsonProperty(PropertyName = "senderID")]
		public int SenderID { get; set; }

		[JsonProperty(PropertyName = "senderAddress")]
		public string SenderAddress { get; set; }

		[JsonProperty(PropertyName = "senderEmail")]
		public string SenderEmail { get; set; }

		[JsonProperty(PropertyName = "senderFax")]
		public string SenderFax { get; set; }

		[JsonProperty(PropertyName = "senderPhone")]
		public string SenderPhone { get; set; }

		[JsonProperty(PropertyName = "returnAddress")]
		public string ReturnAddress { get; set; }

		[JsonProperty(PropertyName = "returnEmail")]
		public string ReturnEmail { get; set; }

		[JsonProperty(PropertyName = "returnFax")]
		public string ReturnFax { get; set; }

		[JsonProperty(PropertyName = "returnName")]
		public string ReturnName { get; set; }

		[JsonProperty(PropertyName = "returnPhone")]
		public string ReturnPhone { get; set; }

		/// <summary>
		/// A CarrierMode id; CarrierID is set only for "other".
		/// </summary>
		[JsonProperty(PropertyName = "carrierMode")]
		public string CarrierMode { get; set; }

		/// <summary>
		/// An int, so an unset carrier is sent as 0 rather than left out.
		/// </summary>
		[JsonProperty(PropertyName = "carrierID")]
		public int CarrierID { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestIntrument
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		[ForeignKey(typeof(InterventionRequestModel))]
		public int InterventionRequestModelId { get; set; }

		[JsonProperty(PropertyName = "idMarquage")]
		public string IdMarquage { get; set; }

		[JsonProperty(PropertyName = "mode")]
		public string Mode { get; set; }

		/// <summary>
		/// yyyy-MM-dd.
		/// </summary>
		[JsonProperty(PropertyName = "wantedDate")]
		public string WantedDate { get; set; }

		/// <summary>
		/// Per-instrument type, separate from the InterventionTypeID in the supplier part.
		/// </summary>
		[JsonProperty(PropertyName = "interventionTypeID")]
		public int InterventionTypeID { get; set; }

		[JsonProperty(PropertyName = "remark")]
		public string Remark { get; set; }
	}
}
