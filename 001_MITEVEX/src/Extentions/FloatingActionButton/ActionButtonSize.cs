/*
 * The two sizes a floating action button can take: Small or Normal.
 */
namespace MITEVEX.Extentions.FloatingActionButton
{
	public enum ActionButtonSize
	{
		Small,
		Normal
	}
}
