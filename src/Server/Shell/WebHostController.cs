/*
 * Runs the server's lifetime. Initialize builds the Autofac-based service provider, can start the
 * startup services and the web host, and Start wraps it for the Windows service, then blocks until
 * cancellation. Stop undoes the setup in order: web host stop, its disposal, startup services,
 * then the profiler. Each step runs through ExecuteAndLogError, so a failing step is logged and
 * the later steps still run. Initialize sets the provider, host and startup-controller fields, and
 * Stop reads them.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Logging.LogEntries;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.SystemInformation;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Server.Shell;

public class WebHostController
{
    private readonly GlobalAppSettings _appSettings;
    private readonly FileLoggerWriter _fileLoggerWriter;
    private readonly Func<TimeSpan> _getAppTime;

    /// <summary>
    /// Set once Configure returns; after that a second Initialize throws.
    /// </summary>
    private IServiceProvider? _serviceProvider;
    private IWebHost? _webHost;
    private StartupServiceController? _startupServiceController;

    public WebHostController(GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter, Func<TimeSpan> getAppTime)
    {
        _appSettings = appSettings;
        _fileLoggerWriter = fileLoggerWriter;
        _getAppTime = getAppTime;
    }

    /// <summary>
    /// Can run before Initialize: each step checks its field for null, so only logging and the
    /// profiler stop then act.
    /// </summary>
    public void Stop(string reason)
    {
        try
        {
            using (Profiler.NewTask(nameof(WebHostController) + "." + nameof(Stop)))
            {
                ExecuteAndLogError(() =>
                {
                    // With no web host the stop reason is only logged; otherwise it is handed to
                    // the host's own Stop.
                    if (_webHost == null)
                    {
                        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
                        return;
                    }

                    _webHost.Stop(reason);
                });

                ExecuteAndLogError(() =>
                {
                    if (_webHost is IDisposable disposable)
                    {
                        disposable.Dispose();
                        // Cleared only when the host is disposable, so a non-disposable host keeps
                        // its reference.
                        _webHost = null;
                    }
                });

                ExecuteAndLogError(() =>
                {
                    using var cancellationTokenSource = new CancellationTokenSource();
                    // The one-minute value goes to StopAllServicesAsync; Wait throws
                    // OperationCanceledException after three minutes, and ExecuteAndLogError logs
                    // it.
                    cancellationTokenSource.CancelAfter(TimeSpan.FromMinutes(3));
                    _startupServiceController?.StopAllServicesAsync(TimeSpan.FromMinutes(1), cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);
                });
            }

            // Runs after the Profiler.NewTask scope is disposed, so the profiled task is closed
            // before the profiler stops.
            ExecuteAndLogError(() =>
            {
                ProfilerController.Stop(_getAppTime);
            });
        }
        finally
        {
            // Written even if creating the profiler task throws.
            ConsoleWriter.Info("ManicTime Server " + SystemInfo.Current.ApplicationVersionString + " stopped.");
        }
    }

    /// <summary>
    /// Logs and swallows any exception so that one failing shutdown step doesn't skip the steps
    /// after it.
    /// </summary>
    private void ExecuteAndLogError(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    /// <summary>
    /// Returns the host URL only when start is true and the host's Start returns true; otherwise it
    /// returns null.
    /// </summary>
    public string? Initialize<TStartup>(ServerStartupArguments startupArguments, Assembly[] additionalControllerAssemblies, bool start)
        where TStartup : class
    {
        if (_serviceProvider != null)
        {
            throw new InvalidOperationException("Already initialized.");
        }

        // Relative paths then resolve against the main assembly's folder, not the directory the
        // process was launched from.
        Directory.SetCurrentDirectory(Path.GetDirectoryName(MainAssembly.Current.Location));
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
#pragma warning disable CA1416
            WindowsServiceHelper.Initialize(_appSettings);
#pragma warning restore CA1416
        }

        FileServer.Initialize(_appSettings);

        var appSettingsSnapshot = _appSettings.GetSnapshot();
        // Data and log directories are created before the container is built.
        EnsureDirectoryExists(appSettingsSnapshot.DataDir());
        EnsureDirectoryExists(appSettingsSnapshot.LogsDir());

        try
        {
            ConsoleWriter.Info("ManicTime Server " + SystemInfo.Current.ApplicationVersionString + " started.");
            StorageConfigurationStartupService.DefaultProviderName = "SQLite";
            ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

            var autofacConfigurator = AutofacConfiguratorFactory.Create(_appSettings, startupArguments);
            _serviceProvider = autofacConfigurator.Configure();
            _startupServiceController = _serviceProvider.GetRequiredService<StartupServiceController>();
            if (start)
            {
                // Blocks on the async start, so the startup services are running before the web
                // host is resolved.
                _startupServiceController.StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
            }

            _webHost = _serviceProvider.GetRequiredService<IWebHost>();
            _webHost.Initialize<TStartup>(additionalControllerAssemblies, _fileLoggerWriter);
            // The && short-circuits, so with start false the host is initialized but never
            // started.
            return start && _webHost.Start() ? _webHost.Url : null;
        }
        finally
        {
            // These details are logged even when setup throws.
            ApplicationLog.WriteInfo("Interactive: " + Environment.UserInteractive);
            ApplicationLog.WriteInfo("Host environment type: " + HostEnvironment.Type);

            var minActivityDate = appSettingsSnapshot.MinActivityDate();
            if (minActivityDate != null)
            {
                ApplicationLog.WriteInfo("Minimum activity date: {0}", minActivityDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// The run of the Windows service: starts the server and returns when the token is cancelled;
    /// the service stops it.
    /// </summary>
    public void Start(CancellationToken cancellationToken)
    {
        // [] passes no extra controller assemblies; a null URL prints "Listening on " with nothing
        // after it.
        var url = Initialize<Startup>(new ServerStartupArguments(), [], start: true);
        ConsoleWriter.Info("Listening on " + url);
        // Blocks on the token's wait handle, holding this thread for the whole run.
        cancellationToken.WaitHandle.WaitOne();
    }

    /// <summary>
    /// Only records an application-stop log entry; it stops neither the host nor the services.
    /// </summary>
    public void Shutdown()
    {
        ApplicationLog.WriteInfo(new ApplicationStopLogEntry());
    }

    /// <summary>
    /// Prints to the console only when it actually creates the directory.
    /// </summary>
    private static void EnsureDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Console.WriteLine("Creating directory: {0}", path);
            Directory.CreateDirectory(path);
        }
    }
}
