/*
 * Shows one instrument's card page. The constructor resolves the view model from the Autofac
 * container, builds three bottom tabs whose commands swap the single child of TabContent, and
 * attaches tap handlers to the favorite icon and the image. On appearing, the page sets the theme,
 * subscribes to "EndSync" from the synchronization popup so the instrument reloads, and then
 * initializes the card. The access level passed in sets IsUserAuthorized, which later decides
 * ModifyData and whether an info message is shown.
 */
using System;
using System.Linq;
using MITEVEX.Constants;
using MITEVEX.ViewModels.InstrumentCard;
using MITEVEX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using MITEVEX.Views.Components;
using MITEVEX.ViewModels;
using MITEVEX.Exceptions;
using MITEVEX.Views.Synchronizations;
using MITEVEX.Services;
using MITEVEX.Helpers;

namespace MITEVEX.Views.InstrumentInfo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstrumentCard : ContentPage
	{
        private Locker locker;
        private BottomTabBar bottomTabBar;
        private Instrument _instrument;

        /// <summary>
        /// Returns null when BindingContext holds another type. Setting it raises
        /// OnBindingContextChanged, which reads Instrument.ImageUrl.
        /// </summary>
        public InstrumentCardViewModel ViewModel
        {
            get { return BindingContext as InstrumentCardViewModel; }
            set { BindingContext = value; }
        }

		public InstrumentCard (Instrument instrument, int instrumentAccessLevel)
		{	
			InitializeComponent ();

            locker = new Locker();
            this._instrument = instrument;

            ViewModel = AppContainer.Container.Resolve<InstrumentCardViewModel>(new NamedParameter("instrument", instrument), new NamedParameter("navigation", Navigation));

            // Below C_LEVEL, IsUserAuthorized is left as the view model set it.
            if (instrumentAccessLevel >= BusinessConstants.InstrumentAccess.C_LEVEL)
            {
                ViewModel.IsUserAuthorized = true;
            }

            ViewModel.Instrument = instrument;

            // Identification starts in the theme color while the other two are grey, matching the
            // IdentificationContent added below as the first content.
            TabElement IdentificationTabElement = new TabElement() {
                TabLabel = AppResources.LABEL_INSTRUMENT_IDENTIFICATION,
                TabIconColor =  AppColorService.Get("blueThemeColor"),
                TabIcon = "md-local-offer"
            };
            TabElement MetrologyTabElement = new TabElement() {
                TabLabel = AppResources.LABEL_INSTRUMENT_METROLOGIE,
				TabIconColor = AppColorService.Get("greyColor"),
				TabIcon = "md-build"
            };
			TabElement AdministrationTabElement = new TabElement() {
                TabLabel = AppResources.LABEL_INSTRUMENT_ADMINISTRATION,
				TabIconColor = AppColorService.Get("greyColor"),
				TabIcon = "md-flag"
            };

            // Each command is stored on the view model and also handed to its tab element, so both
            // routes run the same ChangeTab.
            ViewModel.OnClickIdentificationTab = new Command(() =>
            {
                this.ChangeTab(IdentificationTabElement);
            });
            ViewModel.OnClickMetrologyTab = new Command(() =>
            {
                this.ChangeTab(MetrologyTabElement);
            });
            ViewModel.OnClickAdministrationTab = new Command(() =>
            {
                this.ChangeTab(AdministrationTabElement);
            });
 
            IdentificationTabElement.TabCommand = ViewModel.OnClickIdentificationTab;
            MetrologyTabElement.TabCommand = ViewModel.OnClickMetrologyTab;
            AdministrationTabElement.TabCommand = ViewModel.OnClickAdministrationTab;

            bottomTabBar = new BottomTabBar(IdentificationTabElement, MetrologyTabElement, AdministrationTabElement);

            TabBar.Children.Add(bottomTabBar);
            // TabContent is kept at exactly one child, because ChangeTab removes index 0 before
            // adding the new content.
            TabContent.Children.Add(new IdentificationContent());

            var tapGestureRecognizerFavoriteIcon = new TapGestureRecognizer();
            tapGestureRecognizerFavoriteIcon.Tapped += OnClickFavoriteIcon;
            FavoriteIcon.GestureRecognizers.Add(tapGestureRecognizerFavoriteIcon);

            var tapGestureRecognizerImageIcon = new TapGestureRecognizer();
            tapGestureRecognizerImageIcon.Tapped += OnClickImageIcon;
            InstrumentImage.GestureRecognizers.Add(tapGestureRecognizerImageIcon);
		}

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AppSetup.SetTheme(AppColorService.Get("blueThemeColor"), AppColorService.Get("blueDarkColor"));

            // The subscription is made on every appearance, before the card loads, and removed in
            // OnDisappearing, so at most one EndSync handler is active while the page is shown.
            MessagingCenter.Subscribe<SynchronizationPopupPage>(this, "EndSync", async (obj) =>
            {
                try
                {
                    ViewModel.UtilisateurHasUpdate = false;
                    ViewModel.LocalisationHasUpdate = false;
                    await ViewModel.ReloadInstrument();
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            });
            // After loading, an unauthorized user has editing turned off and gets the info
            // message, which is posted to the main thread.
            await ViewModel.InitializeInstrumentCard();

            if (!ViewModel.IsUserAuthorized)
            {
                ViewModel.ModifyData = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.UserMessages.ShowInfoMessage(AppResources.INSTRUMENT_UPDATE_UNAUTHORIZED);
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<SynchronizationPopupPage>(this, "EndSync");
        }

        /// <summary>
        /// Recolors the tab bar, drops the current content and picks the new one by matching text
        /// in the localized tab label. For example, a label containing "Métrologie" shows
        /// MetrologyContent with ModifyData false. Only Administration enables editing, and only
        /// when IsUserAuthorized is true. A label that matches none of the three words leaves
        /// TabContent empty.
        /// </summary>
        public void ChangeTab(TabElement newTab)
        {
            this.bottomTabBar.ChangeTabColor(newTab);
            this.TabContent.Children.RemoveAt(0);

            if (newTab.TabLabel.ToString().Contains("Identification"))
            {
                ViewModel.ModifyData = false;
                this.TabContent.Children.Add(new IdentificationContent());
            }
            else if (newTab.TabLabel.ToString().Contains("Métrologie"))
            {
                ViewModel.ModifyData = false;
                this.TabContent.Children.Add(new MetrologyContent());
            }
            else if (newTab.TabLabel.ToString().Contains("Administration"))
            {
                ViewModel.ModifyData = ViewModel.IsUserAuthorized;
                this.TabContent.Children.Add(new AdministrationContent());
            }
        }

        public async void OnClickModifyData(object sender, EventArgs e)
        {
            // Both arguments passed to EditData are empty strings.
            await ViewModel.EditData("", "");
        }

        async void OnClickFavoriteIcon(object sender, EventArgs e)
        {
            // Taps are ignored while a scale animation runs. Each accepted tap shrinks the icon to
            // 0.95 over 50 ms and restores it over 50 ms, then toggles the favorite once.
            if (!FavoriteIcon.AnimationIsRunning("ScaleTo"))
            {
                await FavoriteIcon.ScaleTo(0.95, 50, Easing.CubicOut);
                await FavoriteIcon.ScaleTo(1.0, 50, Easing.CubicIn);
                await ViewModel.ManageFavoriteInstrument();
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Runs whenever the view model is replaced, so the image follows the bound instrument.
            this.InstrumentImage.Source = ViewModel.Instrument.ImageUrl;
            base.OnBindingContextChanged();
        }

        void OnClickImageIcon(object sender, EventArgs e)
        {
            // Uses the instrument captured in the constructor, not ViewModel.Instrument, for the
            // maker and maker-reference arguments.
            MyInstrumentsViewModel.OpenPopUpImage(_instrument.Constructeur, _instrument.ReferenceConstructeur, base.Navigation);
        }
	}
}
