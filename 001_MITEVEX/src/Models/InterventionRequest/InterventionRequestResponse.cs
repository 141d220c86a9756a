/*
 * The server's reply to an intervention request: a PDF document string, a message and
 * per-instrument results. SourceString and Offline are outside the opt-in JSON mapping.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MITEVEX.Models.InterventionRequest
{
	[JsonObject(MemberSerialization.OptIn)]
	public class InterventionRequestResponse
	{
		public string SourceString { get; set; }

		[JsonProperty(PropertyName = "pdfDocument")]
		public string PdfDocument { get; set; }

		[JsonProperty(PropertyName = "message")]
		public string Message { get; set; }

		[JsonProperty(PropertyName = "instruments")]
		public virtual List<InterventionRequestInstrumentResponse> Instruments { get; set; }

		public bool Offline { get; set; }

		/// <summary>
		/// False as soon as one instrument has no error. A null list, an empty list or a list where
		/// every instrument failed all give true.
		/// </summary>
		public virtual bool ErrorExists
		{
			get
			{
				if (Instruments != null && Instruments.Count > 0)
				{
					foreach (var instru in Instruments)
					{
						if (!instru.ErrorExists)
						{
							return false;
						}
					}
				}

				return true;
			}
		}
	}
}
