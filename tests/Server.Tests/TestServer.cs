using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests;

/// <summary>
/// A server on a temporary settings file and data folder, joined as Program joins it. Services
/// comes from a container built the way the addadmin command builds one.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly WebHostController? _webHostController;

    public TestServer(bool start = true, object? settings = null)
    {
        Dir = Directory.CreateTempSubdirectory("server-tests").FullName;
        // Port 0 lets the operating system pick a free port, so each test's server gets its own;
        // tests that need the address read Url.
        var settingsObject = JObject.FromObject(new { url = "http://127.0.0.1:0", dataDir = "Data", logsDir = "Logs" });
        if (settings != null)
            settingsObject.Merge(JObject.FromObject(settings));
        File.WriteAllText(SettingsPath, settingsObject.ToString());

        CipherSetup.LoadCipherKey();
        CipherSetup.LoadCipherIv();
        AppSettings = new GlobalAppSettings(SettingsPath);
        var fileLoggerWriter = new FileLoggerWriter(AppSettings.GetSnapshot().LogsDir());
        if (start)
        {
            _webHostController = new WebHostController(AppSettings, fileLoggerWriter, () => TimeSpan.Zero);
            Url = _webHostController.Initialize<Startup>(new ServerStartupArguments(), [], start: true);
        }

        // The container is built even when start is false, so tests without a web host still
        // resolve services; its registrations are those of the addadmin command, not of the
        // running host.
        Services = AutofacConfiguratorFactory.Create(AppSettings, new ServerStartupArguments()).Configure();
    }

    public string Dir { get; }

    public string SettingsPath => Path.Combine(Dir, "ServerSettings.json");

    public GlobalAppSettings AppSettings { get; }

    /// <summary>
    /// Null when start is false; Client dereferences it, so only call Client on a started server.
    /// </summary>
    public string? Url { get; }

    public IServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// An active native user, made by the addadmin command or, for others, its first step.
    /// </summary>
    public Task CreateUserAsync(string username, string password, bool administrator)
    {
        return administrator
            ? AddAdministratorCommand.RunAsync(Services, username, password)
            : AddAdministratorCommand.EnsureNativeUserAsync(Services, username, password);
    }

    public HttpClient Client(string? username = null, string? password = null)
    {
        var client = new HttpClient { BaseAddress = new Uri(Url!) };
        if (username != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        return client;
    }

    public void Dispose()
    {
        _webHostController?.Stop("Test finished");
        _webHostController?.Shutdown();
        // An IOException from a file still open in the folder is swallowed, which leaves the
        // temporary folder behind rather than failing the test.
        try
        {
            Directory.Delete(Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
