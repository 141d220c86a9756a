/*
 * Builds the app's Autofac dependency container once and keeps it in a static field for the rest
 * of the program to resolve from. Platform and plugin objects are registered as factory lambdas
 * that hand back instances held by their own static accessors or by Xamarin.Forms
 * DependencyService, so Autofac never constructs them. Application services are registered as
 * single instances shared by every consumer, while view models use the default lifetime, so each
 * resolve builds a fresh one. RegisterIOC must run before any code reads Container, because the
 * field stays null until Build returns.
 */
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Components;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.ViewModels.InstrumentCard;
using MITEVEX.ViewModels.Inventory;
using MITEVEX.ViewModels.Popups;
using MITEVEX.ViewModels.Settings;
using MITEVEX.ViewModels.InterventionRequest;
using Autofac;

namespace MITEVEX
{
    public static class AppContainer
    {
        /// <summary>
        /// Null until RegisterIOC finishes. A second call swaps in a new container, so singletons
        /// created by the old one are not reused by later resolves.
        /// </summary>
        public static IContainer Container;
        public static void RegisterIOC()
        {
            var builder = new ContainerBuilder();


            // Each lambda runs at resolve time and returns whatever its static accessor holds at
            // that moment. With no lifetime set, Autofac calls the lambda again on every resolve
            // instead of caching the result.
            builder.Register(c => ConnectivityChecker.Instance).As<IConnectivityChecker>();
            builder.Register(c => Plugin.DeviceInfo.CrossDeviceInfo.Current).As<Plugin.DeviceInfo.Abstractions.IDeviceInfo>();
            builder.Register(c => Plugin.SecureStorage.CrossSecureStorage.Current).As<Plugin.SecureStorage.Abstractions.ISecureStorage>();
            builder.Register(c => Acr.UserDialogs.UserDialogs.Instance).As<Acr.UserDialogs.IUserDialogs>();
            // DependencyService.Get looks up the implementation the platform project registered
            // with Xamarin.Forms. That lookup happens when the interface is first resolved, not
            // here, so a missing platform implementation only shows up at resolve time.
            builder.Register(c => Xamarin.Forms.DependencyService.Get<IHashService>()).As<IHashService>();
            builder.Register(c => Xamarin.Forms.DependencyService.Get<IDatabaseConnection>()).As<IDatabaseConnection>();
            builder.Register(c => Xamarin.Forms.DependencyService.Get<IKeyboardDismissalService>()).As<IKeyboardDismissalService>();
            builder.Register(c => Xamarin.Forms.DependencyService.Get<IUserMessages>()).As<IUserMessages>();

            // The web client is shared, and Autofac also fills its public settable properties
            // after construction. Allowing circular dependencies lets such a property point back,
            // through other singletons, to the client itself without failing resolution.
            builder.RegisterType<HttpWebClient>()
                .As<IHttpWebRequest>()
                .SingleInstance()
                .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

            // SingleInstance gives one object per container, shared by every view model and
            // service that asks for the interface.
            builder.RegisterType<PageService>().As<IPageService>().SingleInstance();
            builder.RegisterType<AuthenticationService>().As<IAuthenticationService>().SingleInstance();
            builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
            builder.RegisterType<InterventionRequestService>().As<IInterventionRequestService>().SingleInstance();
            builder.RegisterType<VersionCheckerService>().As<IVersionCheckerService>().SingleInstance();
            builder.RegisterType<InventoryService>().As<IInventoryService>().SingleInstance();
            builder.RegisterType<InterventionService>().As<IInterventionService>().SingleInstance();
            builder.RegisterType<SynchronisationService>().As<ISynchronisationService>().SingleInstance();
            builder.RegisterType<ScanService>().As<IScanService>().SingleInstance();
            builder.RegisterType<InstrumentService>().As<IInstrumentService>().SingleInstance();

            builder.RegisterType<Database>().As<IDatabase>().SingleInstance();
            builder.RegisterType<WebServices>().As<IWebServices>().SingleInstance();
            builder.RegisterType<FeedbackService>().As<IFeedbackService>().SingleInstance();
            
            builder.RegisterType<PreferencesInterventionService>().As<IPreferencesInterventionService>().SingleInstance();
            builder.RegisterType<ScanResultsService>().As<IScanResultsService>().SingleInstance();
            builder.RegisterType<FileService>().As<IFileService>().SingleInstance();
            builder.RegisterType<BugService>().As<IBugService>().SingleInstance();
            builder.RegisterType<AppColorService>().As<IAppColorService>().SingleInstance();

            // Registered under its own type with the default lifetime, so each consumer receives a
            // new helper.
            builder.RegisterType<OpenInstrumentHelper>();

            // View models are resolved by concrete type. Their constructor parameters are filled
            // from the interface registrations above, so a view model needing an unregistered
            // interface fails when it is resolved.
            builder.RegisterType<LoginViewModel>().AsSelf();
            builder.RegisterType<ConfirmInterventionInventoryViewModel>().AsSelf();
            builder.RegisterType<SynchronizationViewModel>().AsSelf();
            builder.RegisterType<FeedbackViewModel>().AsSelf();
            builder.RegisterType<ScanPageViewModel>().AsSelf();
            builder.RegisterType<InterventionRequestViewModel>().AsSelf();
            builder.RegisterType<InstrumentCardViewModel>().AsSelf();
            builder.RegisterType<ScanHistoryViewModel>().AsSelf();
            builder.RegisterType<SearchPageViewModel>().AsSelf();
            builder.RegisterType<MyInstrumentsViewModel>().AsSelf();
            builder.RegisterType<SettingsViewModel>().AsSelf();
            builder.RegisterType<PreferencesInterventionViewModel>().AsSelf();
            builder.RegisterType<InventoryViewModel>().AsSelf();
            builder.RegisterType<ModificationDataViewModel>().AsSelf();
            builder.RegisterType<InventoryFilterViewModel>().AsSelf();
            builder.RegisterType<ConfirmationPopupViewModel>().AsSelf();
            builder.RegisterType<InformativePopupViewModel>().AsSelf();
            builder.RegisterType<ImagePopupViewModel>().AsSelf();
            builder.RegisterType<SimpleInstrumentViewModel>().AsSelf();
            builder.RegisterType<BasketViewModel>().AsSelf();
            builder.RegisterType<Manage_InterventionRequestViewModel>().AsSelf();
            builder.RegisterType<HomeViewModel>().AsSelf();
            builder.RegisterType<BottomNavigationBarViewModel>().AsSelf();
            builder.RegisterType<NotificationsViewModel>().AsSelf();
            builder.RegisterType<BottomTabBarViewModel>().AsSelf();
            builder.RegisterType<InstrumentCardViewModel>().AsSelf();
            builder.RegisterType<FilteringCriteriasPopupViewModel>().AsSelf();
            builder.RegisterType<MultipleListCriteriaViewModel>().AsSelf();
            builder.RegisterType<ListFilterPopupViewModel>().AsSelf();
            builder.RegisterType<MultipleTextCriteriaViewModel>().AsSelf();
            builder.RegisterType<SwitchCriteriaViewModel>().AsSelf();
            builder.RegisterType<ChoiceCriteriaViewModel>().AsSelf();
            builder.RegisterType<DateCriteriaViewModel>().AsSelf();
            builder.RegisterType<ProfileViewModel>().AsSelf();
            // Build freezes the registrations. Later additions need a new builder and a fresh
            // container assigned to this field.
            Container = builder.Build();
        }
    }
}
