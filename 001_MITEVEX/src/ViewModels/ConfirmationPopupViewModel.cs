/*
 * Holds the title, message and button captions of a confirmation popup, each written through
 * BaseViewModel's SetValue. Nothing here sets defaults, so all four stay null until assigned.
 */
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class ConfirmationPopupViewModel : BaseViewModel
    {
        private string _title;
        private string _message;
        private string _validateLabel;
        private string _cancelLabel;

        public string Title
        {
            get => _title;
            set => SetValue(ref _title, value);
        }

        public string Message
        {
            get => _message;
            set => SetValue(ref _message, value);
        }

        public string ValidateLabel
        {
            get => _validateLabel;
            set => SetValue(ref _validateLabel, value);
        }

        public string CancelLabel
        {
            get => _cancelLabel;
            set => SetValue(ref _cancelLabel, value);
        }
    }
}
