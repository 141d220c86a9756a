/*
 * Two bindable strings, one for a user value and one for a location value, each raising change
 * notification through SetValue. There is no logic beyond that.
 */
using MITEVEX.Models;
using MITEVEX.Services;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace MITEVEX.ViewModels
{
    public class ModificationDataViewModel : BaseViewModel
    {
        private string _userValue;
        private string _localisationValue;

        public string UserValue
        {
            get { return _userValue; }
            set { SetValue(ref _userValue, value); }
        }

        public string LocalisationValue
        {
            get { return _localisationValue; }
            set { SetValue(ref _localisationValue, value); }
        }

    }
}
