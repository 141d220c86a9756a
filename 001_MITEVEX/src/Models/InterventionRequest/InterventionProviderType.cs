using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// Kind of provider: internal recipients or external providers. The id is a string, sent as
	/// the request's supplierType.
	/// </summary>
	public class InterventionProviderType
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		public bool IsInternal()
		{
			return Id == "internal";
		}
	}
}
