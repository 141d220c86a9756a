/*
 * An external provider node in a tree read from JSON, shown through ISelectedTreeView_Model with
 * Name as its Title. The nested "children" array fills a private list. Children and HasChildren
 * both replace a missing list with an empty one, so a leaf never yields null.
 */
using Newtonsoft.Json;
using MITEVEX.Custom;
using System.Collections.Generic;

namespace MITEVEX.Models.InterventionRequest
{
	public class ExternalProvider : ISelectedTreeView_Model
	{
		[JsonProperty(PropertyName = "children")]
		private List<ExternalProvider> _children;

		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "types")]
		public List<int> Types { get; set; }

		[JsonProperty(PropertyName = "isEnabled")]
		public bool IsEnabled { get; set; }

		public string Title => Name;

		public IEnumerable<ISelectedTreeView_Model> Children => _children ?? (_children = new List<ExternalProvider>());

		/// <summary>
		/// Returns false for a leaf whether its list was absent or empty.
		/// </summary>
		public bool HasChildren()
		{
			if (_children != null)
				return _children.Count > 0;
			else
			{
				_children = new List<ExternalProvider>();
				return false;
			}
		} 
	}
}
