/*
 * The four directions a floating action button can expand toward.
 */
namespace MITEVEX.Extentions.FloatingActionButton
{
    public enum ExpandDirection
    {
        Up, Down, Left, Right
    }
}
