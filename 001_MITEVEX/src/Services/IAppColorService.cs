/*
 * Returns a Xamarin.Forms Color for a colour given as a string.
 */
using Xamarin.Forms;

namespace MITEVEX.Services
{
    public interface IAppColorService
    {
        Color GetColor(string color);
    }
}
