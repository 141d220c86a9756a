/*
 * Shows the signed-in user's profile and lists their roles. The view model comes from the Autofac
 * container and becomes the binding context before the XAML loads, and then the blue theme colors
 * are applied. Each time the page appears, the role rows are rebuilt beneath the heading from the
 * view model's user.
 */
using MITEVEX.Services;
using MITEVEX.Models;
using MITEVEX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using MITEVEX.Custom;
using Plugin.Iconize;

namespace MITEVEX.Views.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ContentPage
	{
        #region attributes

        /// <summary>
        /// Returns null when the binding context is not a ProfileViewModel, because the getter uses
        /// an `as` cast.
        /// </summary>
        public ProfileViewModel ViewModel
        {
            get
            {
                return (this.BindingContext as ProfileViewModel);
            }
            set
            {
                this.BindingContext = value;
            }
        }

        #endregion

        #region constructors
		public ProfilePage()
        {
            // This is assigned before InitializeComponent, so the binding context is already set
            // when the XAML elements are created.
            ViewModel = AppContainer.Container.Resolve<ProfileViewModel>();

            InitializeComponent();

            AppSetup.SetTheme(AppColorService.Get("blueThemeColor"), AppColorService.Get("blueDarkColor"));
        }

        #endregion

        #region overrideMethods
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance: the rows of an earlier appearance are removed first. The
            // heading label from the XAML stays first because rows are only added after it.
            while (UserRolesStackLayout.Children.Count > 1)
                UserRolesStackLayout.Children.RemoveAt(1);
            // ViewModel.User and its Roles must be non-null here. For example, three roles give
            // three rows, so the layout then holds four children, counting the heading.
            for (int index = 0; index < this.ViewModel.User.Roles.Count; index++)
            {
                StackLayout roleStackLayout = this.CreateRoleStackLayout(index + 1, this.ViewModel.User.Roles[index]);
                UserRolesStackLayout.Children.Add(roleStackLayout);
            }

        }

        #endregion

        #region subMethods

        /**
         * create a horizontal stackLayout for a role: a bullet label and a vertical stackLayout with one label for each part
         * */
        private StackLayout CreateRoleStackLayout(int index, Role role)
        {
            StackLayout roleStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 10)
            };

            // Start alignment keeps the bullet level with the role's first line. Without it, the
            // bullet would be centered against all four lines.
            Label bulletLabel = new Label
            {
                Text = "‣",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16
            };

            var roleLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            // The order here fixes the display order: the role value first, then the
            // organizational, geographical and financial units.
            roleLayout.Children.Add(this._createRoleLabel(role.Value));
            roleLayout.Children.Add(this._createRoleLabel(role.OrganizationalUnit));
            roleLayout.Children.Add(this._createRoleLabel(role.GeographicalUnit));
            roleLayout.Children.Add(this._createRoleLabel(role.FinancialUnit));

            roleStackLayout.Children.Add(bulletLabel);

            roleStackLayout.Children.Add(roleLayout);

            return roleStackLayout;
        }

        private Label _createRoleLabel(string text)
        {
            // FillAndExpand lets each label take the width that the bullet leaves free.
            return new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
        }

        #endregion

    }
}
