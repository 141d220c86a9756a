// Stand-in for Rg.Plugins.Popup: only the members this app calls.
namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// The popups' scale animation. Popups appear at once here, so it holds nothing.
    /// </summary>
    public class ScaleAnimation
    {
    }
}
