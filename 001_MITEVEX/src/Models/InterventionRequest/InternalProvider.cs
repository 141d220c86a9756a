/*
 * An internal provider tree node read from JSON, shown through ISelectedTreeView_Model with Name
 * as its Title. It also carries a short name, ParentId, TypeId and a disabled flag.
 */
using Newtonsoft.Json;
using MITEVEX.Custom;
using System.Collections.Generic;

namespace MITEVEX.Models.InterventionRequest
{
	public class InternalProvider : ISelectedTreeView_Model
	{
		[JsonProperty(PropertyName = "children")]
		private List<InternalProvider> _children { get; set; }

		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "shortName")]
		public string ShortName { get; set; }

		[JsonProperty(PropertyName = "parentID")]
		public int ParentId { get; set; }

		[JsonProperty(PropertyName = "typeID")]
		public int TypeId { get; set; }

		[JsonProperty(PropertyName = "isDisabled")]
		public bool IsDisabled { get; set; }

		public string Title => Name;

		/// <summary>
		/// Passes the private list through unchanged, so it is null when the JSON had no "children"
		/// key.
		/// </summary>
		public IEnumerable<ISelectedTreeView_Model> Children => _children;

		/// <summary>
		/// Reads Count directly, so the children list must be present.
		/// </summary>
		public bool HasChildren()
		{
			return _children.Count > 0; 
		} 
	}
}
