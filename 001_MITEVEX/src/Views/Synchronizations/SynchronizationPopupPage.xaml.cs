/*
 * Shows a popup that cannot be dismissed while a synchronization runs for one user. The
 * constructor sets up the SynchronizationViewModel with the step configuration and the force flag.
 * OnAppearing subscribes to the end event and starts the sync on a background task. When the sync
 * ends, the page unsubscribes and broadcasts "EndSync" through MessagingCenter. On the main thread
 * it can then swap in a new MainPage, and it closes every popup.
 */
using System;
using System.Threading.Tasks;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.Views.Main;
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.Views.Synchronizations
{
    public partial class SynchronizationPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        User user;
        Boolean _redirectToMainPage;

        public SynchronizationViewModel ViewModel
        {
            get
            {
                return this.BindingContext as SynchronizationViewModel;
            }
            set
            {
                this.BindingContext = value;
            }
        }
        public SynchronizationPopupPage(User user, SynchronizationStep stepsConfig, bool redirectToMainPage = false, bool force = false)
        {
            InitializeComponent();

            this.user = user;
            _redirectToMainPage = redirectToMainPage;
            // Autofac matches NamedParameter by constructor parameter name, so "userLogin" must
            // match the view model's parameter name.
            ViewModel = AppContainer.Container.Resolve<SynchronizationViewModel>(new NamedParameter("userLogin", user.Login));

            ViewModel.Message = AppResources.SYNCHRONISATION_IN_PROGRESS;
            ViewModel.StepConfig = stepsConfig;
            ViewModel.Force = force;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.OnSynchronizationEnd += OnSynchronizationEnd;
            // Paired with UnregisterEvents in OnDisappearing.
            ViewModel.RegisterEvents();

            // The task is discarded and nothing awaits it, so exceptions from StartSynchronization
            // are caught inside the task and passed to ExceptionHandler.
            _ = Task.Run(async () => {
            try
                {
                    await ViewModel.StartSynchronization();
                }
                catch (Exception error)
                {
                    ExceptionHandler.HandleException(error);
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.UnregisterEvents();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the popup stays until the
            // synchronization-end handler closes it.
            return true;
        }

        void OnSynchronizationEnd(SynchronisationStatus endStatus)
        {
            // The handler detaches itself, so the subscription made in OnAppearing leads to one
            // completion handling.
            ViewModel.OnSynchronizationEnd -= OnSynchronizationEnd;
            MessagingCenter.Send(this, "EndSync");

            // The end event can arrive from the background sync task, so page and navigation
            // changes are moved to the UI thread. The new MainPage is set before the popups are
            // removed without animation.
            Device.BeginInvokeOnMainThread(async () => {
                if (_redirectToMainPage)
                {
                    Application.Current.MainPage = new MainPage();
                }
                await Navigation.PopAllPopupAsync(false);
            });
        }
    }
}
