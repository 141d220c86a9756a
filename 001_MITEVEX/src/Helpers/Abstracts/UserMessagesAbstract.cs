/*
 * Shows error and info alerts over the current main page, with localized title and button text.
 * DisplayAlert is not awaited, so both return before the user dismisses the alert.
 */
using System;
using Xamarin.Forms;

namespace MITEVEX.Helpers.Abstracts
{
    public abstract class UserMessagesAbstract
    {
        public virtual void ShowErrorMessage(String message)
        {
            Application.Current.MainPage.DisplayAlert(
               AppResources.ERROR_MESSAGE_TITLE,
               message, AppResources.VALIDATE_ALERT_MESSAGE);
        }
        public virtual void ShowInfoMessage(String message)
        {
            Application.Current.MainPage.DisplayAlert(
               AppResources.INFO_MESSAGE_TITLE,
               message, AppResources.VALIDATE_ALERT_MESSAGE);
        }
    }
}
