/*
 * One marquage value, declared as a foreign key to Instrument.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace MITEVEX.Models.InterventionRequest
{
	public class IneligibleMarquage
	{
		[ForeignKey(typeof(Instrument))]
		public string Marquage { get; set; }
	}
}
