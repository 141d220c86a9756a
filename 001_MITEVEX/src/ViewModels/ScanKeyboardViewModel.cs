/*
 * Collects marquages typed on the keyboard scan screen into an observable list. The view must
 * assign EntryMarquage before AddTypedMarquage runs, because the command passes keepFocus as true
 * and calls Focus on that entry.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class ScanKeyboardViewModel : BaseViewModel
    {
        public Entry EntryMarquage;

        private ObservableCollection<string> _marquages = new ObservableCollection<string>();
        private string _typedMarquage;
        private string _errorMessage;
        private bool _showErrorMessage;

        public ObservableCollection<string> Marquages
        {
            get => _marquages;
            set => SetValue(ref _marquages, value);
        }

        public string TypedMarquage
        {
            get => _typedMarquage;
            set => SetValue(ref _typedMarquage, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetValue(ref _errorMessage, value);
        }

        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set => SetValue(ref _showErrorMessage, value);
        }

        public ICommand AddTypedMarquage { get; set; }

        public ScanKeyboardViewModel()
        {
            AddTypedMarquage = new Command(() => AddTypedMarquageHandler(true));
        }

        public void AddTypedMarquageHandler(bool keepFocus)
        {
            if (keepFocus)
            {
                // Focus is called before the text check, so it happens even when nothing was
                // typed.
                EntryMarquage.Focus();
            }

            // Null or empty input is ignored, and duplicates are kept. The field is cleared after
            // each add so the next marquage can be typed at once.
            if (!string.IsNullOrEmpty(TypedMarquage))
            {
                Marquages.Add(TypedMarquage);
                TypedMarquage = string.Empty;
            }
        }
    }
}
