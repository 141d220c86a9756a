using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// Contact details of the chosen provider, copied into the request's supplier fields.
	/// </summary>
	public class ProviderDetail
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "address")]
		public string Address { get; set; }

		[JsonProperty(PropertyName = "phone")]
		public string Phone { get; set; }

		[JsonProperty(PropertyName = "fax")]
		public string Fax { get; set; }

		[JsonProperty(PropertyName = "email")]
		public string Email { get; set; }
	}
}
