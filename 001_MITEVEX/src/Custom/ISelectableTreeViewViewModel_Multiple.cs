/*
 * Exposes a view model's several selected tree nodes as a settable list.
 */
using System.Collections.Generic;

namespace MITEVEX.Custom
{
	public interface ISelectableTreeViewViewModel_Multiple{
		List<ISelectedTreeView_Model> ElementsSelected {get;set;}
	}
}
