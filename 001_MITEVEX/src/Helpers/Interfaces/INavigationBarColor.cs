/*
 * Sets the status bar colour from a Xamarin.Forms Color.
 */
using Xamarin.Forms;

namespace MITEVEX.Helpers.Interfaces
{
    public interface INavigationBarColor
    {
        void SetStatusBarColor(Color color);

    }
}
