/*
 * Exposes the one tree node a single-select view model has chosen.
 */
namespace MITEVEX.Custom
{
    public interface ISelectableTreeViewViewModel_Single
    {
		 ISelectedTreeView_Model ElementSelected {get;set;}

    }
}
