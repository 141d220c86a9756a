/*
 * One past intervention request as returned in JSON, with its supplier, dates, applicant,
 * beneficiary, carrier, remark and status. The instruments it covered are plain strings, not
 * Instrument objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MITEVEX.Models.InterventionRequest
{
	public class HistoryInterventionRequest
	{
		/// <summary>
		/// Two named status values. Status is a free string, and nothing here limits it to these.
		/// </summary>
		public const string InProgressStatus = "in_progress";

		public const string AwaitingDispatchStatus = "awaiting_dispatch";

		[JsonProperty(PropertyName = "interventionRequestID")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "interventionRequestNumber")]
		public string RequestNumber { get; set; }

		[JsonProperty(PropertyName = "supplier")]
		public string Supplier { get; set; } 
		
		/// <summary>
		/// CreationDate and ExpectedDate are non-nullable. An absent key leaves DateTime's default
		/// value, while a JSON null for either cannot be read into them.
		/// </summary>
		[JsonProperty(PropertyName = "creationDate")]
		public DateTime CreationDate { get; set; } 
		
		[JsonProperty(PropertyName = "interventionType")]
		public string InterventionType { get; set; } 
		
		[JsonProperty(PropertyName = "localization")]
		public string Localization { get; set; } 
		
		[JsonProperty(PropertyName = "expectedDate")]
		public DateTime ExpectedDate { get; set; } 
		
		[JsonProperty(PropertyName = "remark")]
		public string Remark { get; set; } 
		
		[JsonProperty(PropertyName = "applicant")]
		public string Applicant { get; set; } 
		
		[JsonProperty(PropertyName = "beneficiary")]
		public string Beneficiary { get; set; } 
		
		[JsonProperty(PropertyName = "carrier")]
		public string Carrier { get; set; } 
		
		[JsonProperty(PropertyName = "instruments")]
		public List<string> Instruments { get; set; }

		[JsonProperty(PropertyName = "status")]
		public string Status { get; set; }
	}
}
