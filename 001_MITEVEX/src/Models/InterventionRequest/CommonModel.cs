/*
 * A generic integer id and name pair bound to the JSON keys "id" and "name".
 */
using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	public class CommonModel
	{
		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
	}
}
