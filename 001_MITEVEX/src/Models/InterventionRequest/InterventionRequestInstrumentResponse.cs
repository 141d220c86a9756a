/*
 * The per-instrument outcome of an intervention request. Opt-in serialization means only the four
 * JSON-bound properties are read or written.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace MITEVEX.Models.InterventionRequest
{
	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestInstrumentResponse
	{
		[JsonProperty(PropertyName = "instrumentID")]
		public string InstrumentId { get; set; }

		[JsonProperty(PropertyName = "isValidate")]
		public bool IsValidate { get; set; }

		[JsonProperty(PropertyName = "errCode")]
		public string ErrCode { get; set; }

		[JsonProperty(PropertyName = "errMessage")]
		public string ErrMessage { get; set; }

		/// <summary>
		/// Counts as an error whenever ErrMessage is non-null, whatever IsValidate or ErrCode hold.
		/// </summary>
		public bool ErrorExists => ErrMessage != null;
	}
}
