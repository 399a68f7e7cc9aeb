using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Builds the server's one Autofac container.
/// </summary>
public class AutofacConfigurator
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ServerStartupArguments _startupArguments;

    public AutofacConfigurator(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
    {
        _appSettings = appSettings;
        _startupArguments = startupArguments;
    }

    /// <summary>
    /// This method builds the container. The returned provider owns it, and disposing the provider
    /// disposes the container. When a service is registered more than once, Autofac resolves the
    /// last registration for a single instance.
    /// </summary>
    public IServiceProvider Configure()
    {
        var services = new ServiceCollection();
        services.AddLogging(logging =>
        {
            // Writer may be null. Then no logging provider is added here.
            if (ApplicationLog.Writer != null)
                logging.AddProvider(ApplicationLog.Writer);
        });

        var builder = new ContainerBuilder();
        // Populate comes first so that ILogger<T> and the other collection services resolve. A
        // registration below for the same service overrides the one from the collection.
        builder.Populate(services);
        builder.RegisterInstance(_appSettings);
        builder.RegisterInstance(_startupArguments);
        builder.RegisterInstance(TimeProvider.System).As<TimeProvider>();
        // There is one snapshot per lifetime scope, so everything resolved in that scope sees the
        // same settings.
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>().InstancePerLifetimeScope();
        // The path to Server.db in the data directory is read once, on the first resolve of this
        // single instance.
        builder.Register(c => new DocumentDatabase(Path.Combine(_appSettings.GetSnapshot().DataDir(), "Server.db"))).SingleInstance();

        builder.RegisterModule<ServiceModule>();
        builder.RegisterModule<MyTimelinesModule>();
        builder.RegisterPrimaryTeams();

        builder.RegisterType<LicenseDataProvider>().SingleInstance();
        builder.RegisterType<DocumentVersionProvider>().SingleInstance();
        // The provider is chosen once, on first resolve, from the multitenancy setting at that
        // moment.
        builder.Register<IWebCatApiKeyProvider>(c => c.Resolve<IMultitenancySettings>().Enabled
                ? new CloudWebCatApiKeyProvider(c.Resolve<GlobalAppSettings>(), c.Resolve<ILogger<CloudWebCatApiKeyProvider>>())
                : new HashingWebCatApiKeyProvider(c.Resolve<IServiceProvider>()))
            .SingleInstance();

        // One shared instance serves all three interfaces.
        builder.RegisterType<UserContextAccessor>().As<IUserAccessor>().As<IAuthorizationTokenAccessor>().As<IUserContextScopeFactory>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
        builder.RegisterType<ServerRoleDatabase>().SingleInstance();
        // Resolving UserService and resolving IUserService both give the same instance.
        builder.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<EventManager>().SingleInstance();
        builder.RegisterType<RequestTypeCache>().SingleInstance();
        builder.RegisterType<VisibleUsersChecker>().InstancePerLifetimeScope();
        builder.RegisterType<TeamMembersChecker>().InstancePerLifetimeScope();
        // The same TeamDatabase instance is also the IObservable<TeamSaved> source.
        builder.RegisterType<TeamDatabase>().AsSelf().As<IObservable<TeamSaved>>().SingleInstance();
        builder.RegisterType<LeaveService>().SingleInstance();
        builder.RegisterType<LeaveTypeDatabase>().SingleInstance();
        builder.RegisterType<AnnualLeaveDatabase>().SingleInstance();
        builder.RegisterType<NotificationService>().SingleInstance();
        builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
        builder.RegisterType<AssignmentUpdaterFactory>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();

        builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterType<ErrorHelper>().SingleInstance();

        // Both startup services register as IStartupService. IEnumerable<IStartupService> yields
        // them in registration order, and a single resolve gets the last one.
        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<StartupServiceController>().SingleInstance();
        builder.RegisterType<WebHost>().As<IWebHost>().SingleInstance();

        return new AutofacServiceProvider(builder.Build());
    }
}
