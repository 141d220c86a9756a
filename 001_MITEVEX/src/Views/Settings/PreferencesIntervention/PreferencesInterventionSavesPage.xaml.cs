/*
 * Lists the saved preference intervention requests for one type and opens a form page, sharing
 * this page's view model, either to edit a tapped save or to create a new one. The view model's
 * locker gates item taps. The list reloads and the lock is released each time the page appears.
 */
using System;
using MITEVEX.ViewModels.Settings;
using MITEVEX.Exceptions;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Settings.PreferencesIntervention
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreferencesInterventionSavesPage : Components.ActionButtonPage
	{
		public PreferencesInterventionSavesPage(MITEVEX.Models.InterventionRequest.Type type)
		{
			InitializeComponent();
			// The page's Navigation is passed to the view model so that it can push the form page.
			ViewModel = AppContainer.Container.Resolve<PreferencesInterventionViewModel>(new NamedParameter("navigation", Navigation));
			ButtonColor = (Color)Application.Current.Resources["blueThemeColor"];
			ButtonIcon = "md-add";
			ViewModel.SelectedType = type;
			Title = type.Name;
		}

		public PreferencesInterventionViewModel ViewModel
		{
			get { return BindingContext as PreferencesInterventionViewModel; }
			set { BindingContext = value; }
		}

		protected override async void OnAppearing()
		{
			// Reloads on every appearance, including the return from the form. The lock is
			// released only after loading finishes.
			await ViewModel.InitializeSavesList();

			ViewModel.locker.unlock();
			ViewModel.IsInitialized = false;
		}

		private async void SavesListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				((ListView)sender).SelectedItem = null;

				// The form opens only when the lock is taken, so repeated taps are ignored until
				// the page appears again.
				if (ViewModel.locker.doLock())
				{
					await ViewModel.OpenNextPage(new PreferencesInterventionFormPage(ViewModel, (PreferencesInterventionRequest)e.Item));
				}
			}
			catch (Exception ex)
			{
				// Releasing the lock on failure keeps the list tappable.
				ViewModel.locker.unlock();
				ExceptionHandler.HandleException(ex);
			}
		}

		protected override async void HandleActionButton()
		{
			// A fresh request opens the form for a new save. This path does not take the lock.
			await ViewModel.OpenNextPage(new PreferencesInterventionFormPage(ViewModel, new PreferencesInterventionRequest()));
		}
	}
}
