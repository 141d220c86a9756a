/*
 * Declares two synchronous calls that take a message string, one for errors and one for
 * information.
 */
namespace MITEVEX.Services
{
    public interface IUserMessages
    {
        void ShowErrorMessage(string message);
        void ShowInfoMessage(string message);
    }
}
