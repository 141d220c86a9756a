/*
 * A saved set of intervention request choices, stored as a SQLite row and bound to JSON keys. Each
 * row has an auto-incremented local Id and a SaveName, and records the user login, intervention
 * and location type ids, supplier details, sender details and carrier choice.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace MITEVEX.Models.Settings
{
	public class PreferencesInterventionRequest
	{
		/// <summary>
		/// SQLite assigns this on insert. It carries no JsonProperty name.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "saveName")]
		public string SaveName { get; set; }

		[JsonProperty(PropertyName = "userLogin")]
		public string UserLogin { get; set; }

		[JsonProperty(PropertyName = "interventionTypeID")]
		public int InterventionTypeID { get; set; }

		[JsonProperty(PropertyName = "locationTypeID")]
		public int LocationTypeID { get; set; }

		/// <summary>
		/// SupplierType is text while SupplierID is an integer. The supplier's name, address and
		/// contact details are copied into the row alongside the id.
		/// </summary>
		[JsonProperty(PropertyName = "supplierType")]
		public string SupplierType { get; set; }

		[JsonProperty(PropertyName = "supplierID")]
		public int SupplierID { get; set; }

		[JsonProperty(PropertyName = "supplierName")]
		public string SupplierName { get; set; }

		[JsonProperty(PropertyName = "supplierAddress")]
		public string SupplierAddress { get; set; }

		[JsonProperty(PropertyName = "supplierPhone")]
		public string SupplierPhone { get; set; }

		[JsonProperty(PropertyName = "supplierFax")]
		public string SupplierFax { get; set; }

		[JsonProperty(PropertyName = "supplierEmail")]
		public string SupplierEmail { get; set; }

		[JsonProperty(PropertyName = "senderID")]
		public int SenderID { get; set; }

		[JsonProperty(PropertyName = "senderAddress")]
		public string SenderAddress { get; set; }
		
		[JsonProperty(PropertyName = "senderPhone")]
		public string SenderPhone { get; set; }

		[JsonProperty(PropertyName = "senderFax")]
		public string SenderFax { get; set; }

		[JsonProperty(PropertyName = "senderEmail")]
		public string SenderEmail { get; set; }

		/// <summary>
		/// Stored as a string, the same type as CarrierMode.Id, while CarrierID is an integer like
		/// Carrier.Id.
		/// </summary>
		[JsonProperty(PropertyName = "carrierMode")]
		public string CarrierMode { get; set; }

		[JsonProperty(PropertyName = "carrierID")]
		public int CarrierID { get; set; }
	}
}
