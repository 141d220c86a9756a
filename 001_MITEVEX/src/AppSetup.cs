using System.Threading.Tasks;
using Autofac;
using MITEVEX.Helpers.Interfaces;
using Plugin.Iconize;
using Plugin.Iconize.Material;
using Xamarin.Forms;

namespace MITEVEX
{
    /// <summary>
    /// Start-up work of the shared code and the colours of the screens.
    /// </summary>
    public static class AppSetup
    {
        /// <summary>
        /// Builds the container and brings the local database up to date.
        /// </summary>
        public static async Task Setup()
        {
            AppContainer.RegisterIOC();
            var database = AppContainer.Container.Resolve<IDatabase>();
            // Upgrades drop tables that must exist, so they are created first.
            await database.CreateTablesAsync();
            await database.StartMigration();
        }

        public static void InitializeIconize()
        {
            Iconize.With(new MaterialModule());
        }

        /// <summary>
        /// The navigation bar takes the theme colour and the status bar the dark one.
        /// </summary>
        public static void SetTheme(Color themeColor, Color darkColor)
        {
            if (Application.Current.MainPage is MasterDetailPage mainPage && mainPage.Detail is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = themeColor;
            }
            DependencyService.Get<INavigationBarColor>().SetStatusBarColor(darkColor);
        }
    }
}
