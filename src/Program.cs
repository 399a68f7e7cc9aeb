using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Server.Shell;

// Started first so the reported uptime also covers parsing and setup.
var appTime = Stopwatch.StartNew();
var arguments = ServerStartupArguments.Parse(args);
if (arguments.JsonConsole)
{
    ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
}

CipherSetup.LoadCipherKey();
CipherSetup.LoadCipherIv();

var appSettings = new GlobalAppSettings(Path.Combine(AppContext.BaseDirectory, "ServerSettings.json"));
var fileLoggerWriter = new FileLoggerWriter(appSettings.GetSnapshot().LogsDir());
var webHostController = new WebHostController(appSettings, fileLoggerWriter, () => appTime.Elapsed);

switch (arguments.Command)
{
    case null:
        break;
    // Runs without starting the web host and exits; a missing name or password falls through to
    // the usage text.
    case "addadmin" when arguments.Username != null && arguments.Password != null:
        var services = AutofacConfiguratorFactory.Create(appSettings, arguments).Configure();
        bool added;
        try
        {
            added = await AddAdministratorCommand.RunAsync(services, arguments.Username, arguments.Password);
        }
        catch (ArgumentException ex)
        {
            Console.Error.WriteLine(ex.Message);
            // Bad input exits with 2, the same code as wrong usage.
            return 2;
        }

        ConsoleWriter.Info(arguments.Username + (added ? " is now an administrator." : " is already an administrator."));
        return 0;
    default:
        Console.Error.WriteLine("Usage: Server [--json-console] | Server addadmin -u NAME -p PASSWORD");
        return 2;
}

// Run by the service manager: Run blocks until the service stops, then the host is shut down.
if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
{
    ServiceBase.Run(new WebHostService(webHostController));
    webHostController.Shutdown();
    return 0;
}

var url = webHostController.Initialize<Startup>(arguments, [], start: true);
if (url == null)
{
    webHostController.Stop("The server did not start");
    return 1;
}

ConsoleWriter.Info("Listening on " + url);

var stopRequested = new TaskCompletionSource<string>();
Console.CancelKeyPress += (_, e) =>
{
    // Cancelling keeps the runtime from ending the process so the host is stopped below;
    // TrySetResult ignores a second signal.
    e.Cancel = true;
    stopRequested.TrySetResult("Ctrl+C");
};
// Disposed only at the end of the program, so SIGTERM stays handled for the whole run.
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
{
    context.Cancel = true;
    stopRequested.TrySetResult("SIGTERM");
});

// The signal name is passed on as the stop reason.
webHostController.Stop(await stopRequested.Task);
webHostController.Shutdown();
return 0;
