/*
 * Holds the user's feedback history and a message form for adding to it. LoadFeedbacks replaces
 * the whole list from the service, but only when a connection is available. SendFeedbackCommand
 * checks the message, then connectivity, and only then raises OnStartFormSubmit. On a successful
 * send, it puts the new feedback at the head of the list and clears the input. OnEndFormSubmit and
 * hiding the loading dialog happen in a finally block, so they also run after a failed send.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using System;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        private readonly IFeedbackService _feedbackService;
        private readonly IConnectivityChecker _connectivityChecker;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserMessages _userMessages;
        private string _feedbackMessage;

        /// <summary>
        /// Parameterless delegate used by the two events that bracket a submission.
        /// </summary>
        public delegate void FormSubmitHandler();

        public event FormSubmitHandler OnStartFormSubmit;
        public event FormSubmitHandler OnEndFormSubmit;

        public string FeedbackMessage
        {
            get { return _feedbackMessage; }
            set { SetValue(ref _feedbackMessage, value); }
        }

        /// <summary>
        /// Starts empty so Insert in the send path works even if LoadFeedbacks never ran or
        /// returned early offline.
        /// </summary>
        private ObservableCollection<Feedback> _feedbacks = new ObservableCollection<Feedback>();
        public ObservableCollection<Feedback> Feedbacks
        {
            get { return _feedbacks; }
            set { SetValue(ref _feedbacks, value); }
        }

        public ICommand SendFeedbackCommand { get; private set; }

        public FeedbackViewModel(IFeedbackService feedbackService,
            IConnectivityChecker connectivityChecker,
            IUserDialogs userDialogs,
            IUserMessages userMessages)
        {
            _feedbackService = feedbackService;
            _connectivityChecker = connectivityChecker;
            _userDialogs = userDialogs;
            _userMessages = userMessages;

            // Each execution runs one full check-and-send cycle.
            SendFeedbackCommand = new Command(async () => await OnSendFeedBackAsync());
        }

        /// <summary>
        /// Get the user's feedback from the API
        /// </summary>
        public async Task LoadFeedbacks()
        {
            // Do not load feedbacks if there is not internet connection
            if (!_connectivityChecker.IsConnected())
                return;
            var feedbacks = await _feedbackService.GetFeedbacks();
            // A new collection replaces the old one rather than being filled item by item, so the
            // binding sees a single property change.
            Feedbacks = new ObservableCollection<Feedback>(feedbacks);
        }

        /// <summary>
        /// Verify form data, then send request
        /// </summary>
        private async Task OnSendFeedBackAsync()
        {
            // Check message content
            if (string.IsNullOrEmpty(FeedbackMessage) || FeedbackMessage.Trim().Length == 0 || FeedbackMessage.Equals(AppResources.FEEDBACK_PLACEHOLDER))
            {
                // Whitespace-only text and text equal to the placeholder are treated as empty, and
                // the method stops before any event is raised.
                App.UserMessages.ShowErrorMessage(AppResources.EMPTY_FEEDBACK);
                return;
            }

            // Request internet connectivity
            if (!_connectivityChecker.IsConnected())
            {
                App.UserMessages.ShowErrorMessage(AppResources.CONNECT_TO_NETWORK);
                return;
            }

            // Raised only after both checks pass, so every start event is matched by the end event
            // in finally.
            OnStartFormSubmit?.Invoke();

            Feedback newFeedback = new Feedback();
            // The message is trimmed before sending; "  ok  " is sent as "ok".
            newFeedback.Message = FeedbackMessage.Trim();

            try
            {
                _userDialogs.Loading(AppResources.LOADING_MESSAGE_SENDING);
                await _feedbackService.CreateFeedback(newFeedback);
                // The date is set from the device clock after the call returns, not taken from a
                // service response.
                newFeedback.Date = DateTime.Now;
                // Index 0 keeps the newest entry at the top of the list.
                Feedbacks.Insert(0, newFeedback);
                // The input is cleared only on success, so a failed message stays in the field for
                // another attempt.
                FeedbackMessage = string.Empty;
                _userMessages.ShowInfoMessage(AppResources.FEEDBACK_SUCCESS);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on success and on failure; OnEndFormSubmit comes before the loading dialog
                // is hidden.
                OnEndFormSubmit?.Invoke();
                _userDialogs.Loading().Hide();
            }
        }
    }
}
