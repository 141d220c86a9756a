/*
 * Builds a bottom bar whose three slots each hold one TabElement, with its view model resolved
 * from the Autofac container. The view model remembers the highlighted tab, starting with the
 * first. ChangeTabColor colours the new tab blue, greys the remembered one, then remembers the new
 * tab.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Services;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomTabBar : StackLayout
    {
        public ViewModels.Components.BottomTabBarViewModel ViewModel
        {
            get => BindingContext as ViewModels.Components.BottomTabBarViewModel;
            set => BindingContext = value;
        }

        public BottomTabBar(TabElement tab1, TabElement tab2, TabElement tab3)
        {
            InitializeComponent();

            // The container must already be built when this bar is constructed.
            ViewModel = AppContainer.Container.Resolve<ViewModels.Components.BottomTabBarViewModel>();

            Tab1.Children.Add(tab1);
            Tab2.Children.Add(tab2);
            Tab3.Children.Add(tab3);
            ViewModel.previousTab = tab1;
        }

        public void ChangeTabColor(TabElement newTab)
        {
            // Without this check, reselecting the current tab would set it blue and then grey,
            // leaving no tab highlighted.
            if (newTab != ViewModel.previousTab)
            {
                newTab.TabIconColor = AppColorService.Get("blueThemeColor");

                ViewModel.previousTab.TabIconColor = AppColorService.Get("greyColor");

                ViewModel.previousTab = newTab;
            }
        }
    }
}
