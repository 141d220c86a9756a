/*
 * Acts as the app's main shell: a side menu chooses what fills the Detail area, and the hardware
 * back button is intercepted. Picking a menu entry either starts a full synchronization or builds
 * the entry's page inside an IconNavigationPage. Tapping the avatar opens the profile page. Back
 * on the home page asks whether to log out, back at the root of any other page returns home, and
 * anywhere else pops one page.
 */
using System;
using MITEVEX.ViewModels;
using MITEVEX.Views.Login;
using MITEVEX.Views.Menu;
using MITEVEX.Views.Notifications;
using MITEVEX.Views.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Services;
using MITEVEX.Views.Home;
using Plugin.Iconize;
using System.Linq;
using Autofac;
using MITEVEX.Exceptions;

namespace MITEVEX.Views.Main
{
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();

            // The selection is cleared at the end of the handler, so tapping the same entry again
            // still raises ItemSelected.
            this.menu.MenuListView.ItemSelected += OnItemSelected;

            var tapAvatar = new TapGestureRecognizer();
            tapAvatar.Tapped += OnAvatarClicked;
            menu.AvatarHeader.GestureRecognizers.Add(tapAvatar);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterMenuItem;
            if (item != null)
            {
                // An entry with no target type stands for the synchronization action rather than a
                // page; the lifetime scope is disposed as soon as the call returns.
                if (item.TargetType == null)
                {
                    try
                    {
                        using (var scope = AppContainer.Container.BeginLifetimeScope())
                        {
                            var pageService = scope.Resolve<IPageService>();
                            pageService.StartSynchronizationPage(SynchronizationStep.Step__all, false, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Redirect to global handler
                        ExceptionHandler.HandleException(ex);
                    }
                }
                else
                {
                    // Activator.CreateInstance needs a public parameterless constructor, and the
                    // cast throws if the type is not a Page. Setting IsPresented to false closes
                    // the menu.
                    Detail = new IconNavigationPage((Page)Activator.CreateInstance(item.TargetType));
                    IsPresented = false;
                }

                // Reset item selection
                menu.MenuListView.SelectedItem = null;
            }
        }

        void OnAvatarClicked(object sender, EventArgs e)
        {
            Detail = new IconNavigationPage(new ProfilePage());
            IsPresented = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The top of the detail stack is matched by type name as a string, so renaming
            // HomePage silently changes this branch.
            string pageName = Detail.Navigation.NavigationStack.Last().GetType().Name;
            if (pageName == "HomePage")
            {
                // DisplayAlert is awaited inside the posted action, so the method returns true at
                // once and the dialog's answer is handled later.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var action = await DisplayAlert(AppResources.LOGOUT_TITLE, AppResources.LOGOUT_CONFIRMATION, AppResources.VALIDATE_ACTION, AppResources.REJECT_ACTION);
                    if (action) {
                        using (var scope = AppContainer.Container.BeginLifetimeScope()) {
                            var authService = scope.Resolve<IAuthenticationService>();
                            await authService.LogoutUser();
                            // The login page is built only after LogoutUser completes, as the
                            // full-screen (not modal) login.
                            Application.Current.MainPage = new LoginPage(isModal: false);
                        };
                    }
                });
            }
            else if (Detail.Navigation.NavigationStack.Count == 1)
            {
                // On a root page other than home, back goes to the home page instead of closing
                // the app.
                PageService.ChangeMainPage(typeof(HomePage), null);
            }
            else
            {
                Detail.Navigation.PopAsync();
            }
            // Every branch returns true, so the platform never handles the back press on this page
            // itself.
            return true;
        }
    }
}
