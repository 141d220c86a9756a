/*
 * Builds a step-progress footer for a multi-page flow. The constructor fills a container-resolved
 * view model with step counts, labels and commands, then draws one dot per step. The caller
 * supplies the next-page command, and the previous-page command pops the navigation stack.
 */
using Autofac;
using Xamarin.Forms;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using Plugin.Iconize;

namespace MITEVEX.Views.Components
{
	public partial class BottomNavigationBar
	{
		public BottomNavigationBarViewModel ViewModel
		{
			get { return BindingContext as BottomNavigationBarViewModel; }
			set { BindingContext = value; }
		}

		public BottomNavigationBar(int numberOfSteps, int currentStep, bool hasNextPage, bool hasPreviousPage, Command nextPageCommand, string nextPageLabel, string previousPageLabel = "")
		{
			ViewModel = AppContainer.Container.Resolve<BottomNavigationBarViewModel>();

			ViewModel.HasPreviousPage = hasPreviousPage;
			ViewModel.HasNextPage = hasNextPage;
			ViewModel.CurrentStep = currentStep;
			ViewModel.NumberOfSteps = numberOfSteps;
			ViewModel.PreviousPageLabel = previousPageLabel;
			ViewModel.NextPageLabel = nextPageLabel;
			ViewModel.OpenNextPageCommand = nextPageCommand;
			ViewModel.OpenPreviousPageCommand = new Command(GoToPreviousPage);
			InitializeComponent();

			// Steps are 1-based: with 3 steps and currentStep 2, only the dot at i = 1 is orange.
			for (var i = 0; i < ViewModel.NumberOfSteps; i++)
			{
				StepCircles.Children.Add(new IconLabel()
				{
					Text="md-brightness-1",TextColor = i+1==ViewModel.CurrentStep?AppColorService.Get("orangeThemeColor"):Color.FromHex("#e0e0e0")
				});
			
			}
			// On the last page the next label turns orange and gets a 15-unit right margin.
			if (!ViewModel.HasNextPage)
			{
				LabelNextPage.TextColor = AppColorService.Get("orangeThemeColor");
				LabelNextPage.Margin = new Thickness(0, 0, 15, 0);
			}
		}

		/// <summary>
		/// The pop is not awaited, so this returns before navigation finishes.
		/// </summary>
		public void GoToPreviousPage()
		{
			Navigation.PopAsync();
		}
	}
}
