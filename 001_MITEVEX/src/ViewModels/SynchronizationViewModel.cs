using System.Threading.Tasks;
using MITEVEX.Services;

namespace MITEVEX.ViewModels
{
    /// <summary>
    /// Runs a synchronisation of the given user through the shared synchronisation service and
    /// passes its end status on to the popup.
    /// </summary>
    public class SynchronizationViewModel : BaseViewModel, IEventsSubscriberViewModel
    {
        private readonly ISynchronisationService _synchronisationService;
        private readonly string _userLogin;
        private string _message;

        public event SynchronizationEndHandler OnSynchronizationEnd;

        public string Message
        {
            get => _message;
            set => SetValue(ref _message, value);
        }

        public SynchronizationStep StepConfig { get; set; }

        public bool Force { get; set; }

        public SynchronizationViewModel(string userLogin, ISynchronisationService synchronisationService)
        {
            _userLogin = userLogin;
            _synchronisationService = synchronisationService;
        }

        /// <summary>
        /// The service is shared, so the end handler is attached only while the popup is shown.
        /// </summary>
        public void RegisterEvents()
        {
            _synchronisationService.OnSynchronizationEnd += _onSynchronizationEnd;
        }

        public void UnregisterEvents()
        {
            _synchronisationService.OnSynchronizationEnd -= _onSynchronizationEnd;
        }

        public async Task StartSynchronization()
        {
            await _synchronisationService.Synchronize(_userLogin, StepConfig, Force);
        }

        private void _onSynchronizationEnd(SynchronisationStatus endStatus)
        {
            OnSynchronizationEnd?.Invoke(endStatus);
        }
    }
}
