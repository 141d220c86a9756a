/*
 * Declares a paired register and unregister call for a view model's event subscriptions.
 */
namespace MITEVEX.ViewModels
{
    public interface IEventsSubscriberViewModel
    {
        void RegisterEvents();
        void UnregisterEvents();
    }
}
