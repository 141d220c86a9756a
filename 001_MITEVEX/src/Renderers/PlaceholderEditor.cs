using Xamarin.Forms;

namespace MITEVEX.Renderers
{
    /// <summary>
    /// Editor showing a Placeholder while it is empty; Xamarin.Forms' Editor already does this, so
    /// nothing is added to it.
    /// </summary>
    public class PlaceholderEditor : Editor
    {
    }
}
