/*
 * An integer id and name pair for a carrier, read from JSON.
 */
using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	public class Carrier
	{
		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
	}
}
