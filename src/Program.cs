using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Server.Shell;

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
    case "addadmin" when arguments.Username != null && arguments.Password != null:
        await AddAdministratorAsync(arguments.Username, arguments.Password);
        return 0;
    default:
        Console.Error.WriteLine("Usage: Server [--json-console] | Server addadmin -u NAME -p PASSWORD");
        return 2;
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
    e.Cancel = true;
    stopRequested.TrySetResult("Ctrl+C");
};
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
{
    context.Cancel = true;
    stopRequested.TrySetResult("SIGTERM");
});

webHostController.Stop(await stopRequested.Task);
webHostController.Shutdown();
return 0;

// Makes NAME an administrator. A native user that does not exist yet is invited and activated
// through the user service first.
async Task AddAdministratorAsync(string username, string password)
{
    var serviceProvider = AutofacConfiguratorFactory.Create(appSettings, arguments).Configure();
    var userService = serviceProvider.GetRequiredService<UserService>();
    var tokenGenerator = serviceProvider.GetRequiredService<TokenGenerator>();
    var userDatabase = serviceProvider.GetRequiredService<IUserDatabase>();
    var source = (ManicTimeUser)userService.CreateUserSource(username);
    var existing = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(source.UserType, source.UserKey), CancellationToken.None);
    if (existing.Length == 0)
    {
        var lockSecret = tokenGenerator.Generate();
        await userService.CreateUserAsync(userService.CreateUserSource(username, lockSecret: lockSecret), CancellationToken.None);
        await userService.UnlockUserAsync(userService.CreateUserSource(username, password: password,
            token: tokenGenerator.Generate(), cookieSecret: tokenGenerator.Generate(), lockSecret: lockSecret), CancellationToken.None);
    }

    var added = await serviceProvider.GetRequiredService<ServerRoleDatabase>()
        .AddUserToRoleAsync(ServerRoleDatabase.AdministratorsRoleId, username, CancellationToken.None);
    ConsoleWriter.Info(added ? username + " is now an administrator." : username + " is already an administrator.");
}
