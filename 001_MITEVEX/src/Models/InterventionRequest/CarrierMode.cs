/*
 * A carrier mode read from JSON, whose id is a string rather than an integer.
 */
using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	public class CarrierMode
    {
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
	}
}
