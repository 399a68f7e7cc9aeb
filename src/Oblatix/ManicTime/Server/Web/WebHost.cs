using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// ASP.NET Core on Kestrel at the URL of the settings. Request services come from a child
/// lifetime scope of the server's container, so controllers share its singletons.
/// </summary>
public class WebHost : IWebHost, IDisposable
{
    private readonly ILifetimeScope _lifetimeScope;
    private readonly GlobalAppSettings _appSettings;
    private IHost? _host;

    public WebHost(ILifetimeScope lifetimeScope, GlobalAppSettings appSettings)
    {
        _lifetimeScope = lifetimeScope;
        _appSettings = appSettings;
    }

    public string? Url { get; private set; }

    /// <summary>
    /// This builds the host without starting it, and it must run before Start. Controllers from the
    /// extra assemblies are added as application parts.
    /// </summary>
    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter)
        where TStartup : class
    {
        _host = new HostBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(_lifetimeScope))
            .ConfigureLogging(logging =>
            {
                // The container's logging already writes to the application log's writer.
                logging.ClearProviders();
                if (fileLoggerWriter != ApplicationLog.Writer)
                    logging.AddProvider(fileLoggerWriter);
            })
            .ConfigureServices(services => services.AddSingleton<IHostLifetime, ControllerLifetime>())
            .ConfigureWebHost(web => web
                .UseKestrel()
                .UseUrls(_appSettings.GetSnapshot().Url())
                .UseStartup<TStartup>()
                .ConfigureServices(services =>
                {
                    var mvc = services.AddControllers();
                    foreach (var assembly in additionalControllerAssemblies)
                        mvc.AddApplicationPart(assembly);
                }))
            .Build();
    }

    /// <summary>
    /// Start blocks until Kestrel is listening. A failure is logged and returns false; only a
    /// missing Initialize throws.
    /// </summary>
    public bool Start()
    {
        if (_host == null)
            throw new InvalidOperationException("Not initialized.");

        try
        {
            _host.StartAsync().GetAwaiter().GetResult();
            // This is the address Kestrel actually bound, which can differ from the configured
            // URL; port 0, for example, reports the assigned port. It is null when no address is
            // reported.
            Url = _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();
            return true;
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return false;
        }
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
        // Stop does nothing before Initialize or after Dispose.
        _host?.StopAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _host?.Dispose();
        _host = null;
    }

    /// <summary>
    /// The server's start and stop are WebHostController's; the host does not watch the console.
    /// </summary>
    private sealed class ControllerLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
