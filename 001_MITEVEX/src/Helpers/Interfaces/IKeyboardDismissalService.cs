/*
 * Platform hook for hiding the on-screen keyboard.
 */
namespace MITEVEX.Helpers.Interfaces
{
    public interface IKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
