using System;
using System.Threading.Tasks;
using MITEVEX.Models;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace MITEVEX.Exceptions
{
    /// <summary>
    /// Reports a caught exception: its user-facing text goes to App.UserMessages and a log of it to
    /// DirectoryLogFiles, which the synchronisation sends as a bug and then deletes.
    /// </summary>
    public static class ExceptionHandler
    {
        public const string DirectoryLogFiles = "ErrorLogs";

        public static void HandleException(Exception exception)
        {
            // The refused session already brought up the login modal.
            if (exception is RefreshTokenInvalidException)
            {
                return;
            }

            string userMessage = _getUserMessage(exception);
            // Callers run on any thread; the message is shown on the UI thread.
            Device.BeginInvokeOnMainThread(() => App.UserMessages.ShowErrorMessage(userMessage));
            // The log is written in the background; a log that cannot be written is lost.
            Task.Run(() => _saveLogFile(exception, userMessage));
        }

        /// <summary>
        /// The text HandleException shows for this exception instead of its default one.
        /// </summary>
        public static void SetUserMessage(Exception exception, string userMessage)
        {
            exception.Data[CustomException.UserMessageKey] = userMessage;
        }

        private static string _getUserMessage(Exception exception)
        {
            if (exception.Data[CustomException.UserMessageKey] is string userMessage)
            {
                return userMessage;
            }
            if (exception is CustomException customException && !string.IsNullOrEmpty(customException.FormattedMessage))
            {
                return customException.FormattedMessage;
            }
            return AppResources.ERROR_MESSAGE_TITLE;
        }

        private static async Task _saveLogFile(Exception exception, string userMessage)
        {
            var log = new JObject();
            log.Add("date", DateTime.Now.ToString("o"));
            log.Add("login", LoggedUser.user?.Login);
            log.Add("appVersion", AppResources.APP_VERSION);
            log.Add("type", exception.GetType().FullName);
            log.Add("message", exception.Message);
            log.Add("userMessage", userMessage);
            log.Add("stackTrace", exception.ToString());

            await App.FileHelper.SaveTextFileInDirectory(DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + ".log", DirectoryLogFiles, log.ToString());
        }
    }
}
