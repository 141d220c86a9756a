/*
 * Holds the bindable state of an informative popup: title, message, a list of status rows, a flag
 * for showing the message, and a height. Each property raises change notification through
 * SetValue, and there is no other logic. StatusContent is created empty at construction, so rows
 * can be added to it at once without a null check.
 */
using MITEVEX.ViewModels;
using System.Collections.ObjectModel;
using MITEVEX.Models;

namespace MITEVEX.ViewModels
{
    public class InformativePopupViewModel : BaseViewModel
    {
        private string _title;
        private string _message;
        private ObservableCollection<PopupStatusContentModel> _statusContent;
        private bool _messageToShow;
        /// <summary>
        /// Plain integer supplied by the caller; nothing here derives or limits it.
        /// </summary>
        private int _height;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetValue(ref _title, value);
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetValue(ref _message, value);
            }
        }

        public ObservableCollection<PopupStatusContentModel> StatusContent
        {
            get
            {
                return _statusContent;
            }
            set
            {
                SetValue(ref _statusContent, value);
            }
        }

        public bool MessageToShow
        {
            get
            {
                return _messageToShow;
            }
            set
            {
                SetValue(ref _messageToShow, value);
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                SetValue(ref _height, value);
            }
        }

        public InformativePopupViewModel()
        {
            // Assigned through the property so a view bound before construction ends also receives
            // the change notification.
            StatusContent = new ObservableCollection<PopupStatusContentModel>();
        }
    }
}
