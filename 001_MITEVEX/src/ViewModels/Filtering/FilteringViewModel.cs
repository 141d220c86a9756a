/*
 * Declares an empty filtering view model: no state, only a constructor that does nothing.
 */
using MITEVEX.Helpers;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Components.Cards;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class FilteringViewModel
    {
        public FilteringViewModel()
        {
        }
    }
}
