/*
 * Feedback form page that takes its view model from the Autofac container, sets page texts and
 * theme, and focuses the message field. It listens to the view model's submit start and end events
 * to toggle the form button, and loads feedbacks each time it appears.
 */
using System;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels;

namespace MITEVEX.Views.Feedback {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage {
        public FeedbackViewModel ViewModel {
            get { return BindingContext as FeedbackViewModel; }
            set { BindingContext = value; }
        }

        public FeedbackPage () {
            ViewModel = AppContainer.Container.Resolve<FeedbackViewModel> ();
            InitializeComponent ();
            AppSetup.SetTheme (Services.AppColorService.Get ("blueThemeColor"), Services.AppColorService.Get ("blueDarkColor"));
            FormHeader.Text = AppResources.FEEDBACK_FORM_HEADER;
            FormButton.Text = AppResources.FEEDBACK_FORM_BUTTON.ToUpper ();
            // Queued to the main thread, so the focus call runs after the constructor has
            // finished.
            Device.BeginInvokeOnMainThread (() => {
                FeedbackMessage.Focus ();
            });
            // The button stays disabled from submit start to submit end, blocking repeat presses.
            ViewModel.OnStartFormSubmit += DisableFormButton;
            ViewModel.OnEndFormSubmit += EnableFormButton;
        }

        /// <summary>
        /// As an async void override, errors cannot reach a caller, so they are handled here.
        /// </summary>
        protected override async void OnAppearing () {
            try {
                await ViewModel.LoadFeedbacks ();
            } catch (Exception e) {
                ExceptionHandler.HandleException (e);
            }
        }

        void EnableFormButton () {
            FormButton.IsEnabled = true;
        }

        void DisableFormButton () {
            FormButton.IsEnabled = false;
        }
    }
}
