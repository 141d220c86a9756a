/*
 * Holds the texts and the download command for the prompt that announces a newer app version; the
 * new version number goes into the message when the prompt is built.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class VersionViewModel : BaseViewModel
    {
        public String Message { get; set; }
        public String Title { get; set; } = AppResources.APP_VERSION_CHECKER_TITLE;
        public String CancelLabel { get; set; } = AppResources.APP_VERSION_CHECKER_UPDATE;
        public String ValidateLabel { get; set; } = AppResources.COMMON_CLOSE;
        public ICommand OnOpenDownload { get; private set; }

        public VersionViewModel(string newVersion)
        {
            OnOpenDownload = new Command(OpenDownloadPage);
            // The version string fills the placeholder of the localised message format.
            Message = string.Format(AppResources.APP_VERSION_CHECKER_COMMON_MESSAGE, newVersion);
        }

        public void OpenDownloadPage()
        {
            // Opens a download address on iOS and the store page on Android; on any other platform
            // the command does nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.OpenUri(new Uri("https://mitevex.example/download"));
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new Uri("market://details?id=com.example.mitevex"));
            }
        }
    }
}
