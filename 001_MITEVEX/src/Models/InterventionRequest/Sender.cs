using Newtonsoft.Json;

namespace MITEVEX.Models.InterventionRequest
{
	/// <summary>
	/// A person who can send instruments; CompleteName is the name shown and sent as ReturnName.
	/// </summary>
	public class Sender
	{
		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "firstName")]
		public string FirstName { get; set; }

		[JsonProperty(PropertyName = "lastName")]
		public string LastName { get; set; }

		[JsonProperty(PropertyName = "completeName")]
		public string CompleteName { get; set; }
	}
}
