/*
 * A tree node with an id, a title and recursively nested child nodes.
 */
using System.Collections.Generic;

namespace MITEVEX.Custom
{
    public interface ISelectedTreeView_Model
    {
		int Id {get;}
		string Title{get;}
		IEnumerable<ISelectedTreeView_Model> Children {get;}
		bool HasChildren ();
    }
}
