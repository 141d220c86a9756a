// Stand-in for NGraphics: the app imports the namespace and uses none of its types.
namespace NGraphics
{
    /// <summary>
    /// A drawing pen. Nothing in the app draws with it.
    /// </summary>
    public class Pen
    {
    }
}
