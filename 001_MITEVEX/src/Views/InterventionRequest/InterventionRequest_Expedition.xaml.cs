/*
 * Expedition step of an intervention request. It shares the parent request view model and binds to
 * its expedition sub-model. On construction it fills in the planned return date from the planned
 * expedition date. The bottom bar's command checks the required expedition fields and pushes the
 * summary page with the same parent view model. A locker gates that push: it is released when the
 * page appears again or when the step fails.
 */
using System;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.InterventionRequest;
using MITEVEX.Views.Components;
using MITEVEX.Exceptions;
using Xamarin.Forms;
using Autofac;
using Xamarin.Forms.Xaml;
using MITEVEX.Helpers;

namespace MITEVEX.Views.InterventionRequest
{
	public partial class InterventionRequest_Expedition : ContentPage
	{
        InterventionRequestViewModel _interventionRequestViewModel;

        /// <summary>
        /// This is a typed view of BindingContext, so assigning it rebinds the page, and it reads
        /// as null if the context is of another type.
        /// </summary>
        public ExpeditionViewModel _viewModel { get => BindingContext as ExpeditionViewModel; set => BindingContext = value; }

        protected Locker locker;

		public InterventionRequest_Expedition (InterventionRequestViewModel interventionRequestViewModel)
		{
			InitializeComponent ();
            locker = new Locker();
            _interventionRequestViewModel = interventionRequestViewModel;
            _viewModel = interventionRequestViewModel.ExpeditionViewModel;
            // This runs at every construction and overwrites any return date already on the
            // sub-model.
            _viewModel.PlannedReturnDate = _viewModel.CalculateReturnDate(_viewModel.PlannedExpeditionDate);
            BottomNavbar.Children.Add(new BottomNavigationBar(4, 3, true, true, new Command(GoToSummary), AppResources.INTERVENTION_REQUEST_NAVBAR_SUMMARY, AppResources.INTERVENTION_REQUEST_NAVBAR_PRESTATION));
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This frees GoToSummary again when the user comes back to this page from the summary.
            locker.unlock();
        }

        void GoToSummary()
        {
            try
            {
                if (locker.doLock())
                {
                    // An exception here skips the push and reaches the catch, which frees the
                    // lock.
                    _viewModel.CheckRequiredExpeditionFields();
                    InterventionRequest_Summary summaryPage = new InterventionRequest_Summary(_interventionRequestViewModel);
                    Navigation.PushAsync(summaryPage);
                }
            } catch (Exception e)
            {
                // The lock is freed before the error is handled, so the user can correct the
                // fields and try again.
                locker.unlock();
                ExceptionHandler.HandleException(e);
            }
            
        }
	}
}
