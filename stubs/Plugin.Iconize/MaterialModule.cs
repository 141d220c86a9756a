// Stand-in for Plugin.Iconize: only the members this app calls.
namespace Plugin.Iconize.Material
{
    /// <summary>
    /// The Material icon set, whose names start with "md-". Names are shown as text here, so it
    /// holds nothing.
    /// </summary>
    public class MaterialModule
    {
    }
}
