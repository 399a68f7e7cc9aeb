using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Server.Tests;

public class ScreenshotsAndSetupTests
{
    /// <summary>
    /// The settings object, if given, becomes the server's initial settings.
    /// </summary>
    private static async Task<(TestServer Server, HttpClient Client)> StartWithAdministratorAsync(object? settings = null)
    {
        var server = new TestServer(settings: settings);
        await server.CreateUserAsync("admin@example.com", "Secret1", administrator: true);
        return (server, server.Client("admin@example.com", "Secret1"));
    }

    /// <summary>
    /// Reads the file through a new settings instance, so asserts see what was persisted.
    /// </summary>
    private static ScreenshotsSettings ReadSettingsFile(TestServer server)
    {
        return new GlobalAppSettings(server.SettingsPath).GetSnapshot().GetScreenshotsSettings();
    }

    [Fact]
    public async Task Screenshot_settings_are_saved_to_the_settings_file_and_shown()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        var post = await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/tmp/shots&isPathDefault=false&daysLimitValue=30", null);
        var shown = JObject.Parse(await client.GetStringAsync("ui-api/screenshotsSettings"));

        Assert.Equal(HttpStatusCode.OK, post.StatusCode);
        Assert.True((bool)shown["enabled"]!);
        Assert.Equal("/tmp/shots", (string?)shown["dir"]);
        Assert.Equal(30, (int?)shown["keepDays"]);
        // The two positions the request does not set come out as null and true.
        Assert.Equal(new ScreenshotsSettings(true, "/tmp/shots", null, 30, true), ReadSettingsFile(server));
    }

    [Fact]
    public async Task Default_path_stores_no_folder_and_disabling_keeps_the_rest()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/tmp/shots&isPathDefault=true&daysLimitValue=7", null);
        // With isPathDefault true no folder is stored, even though a path was sent.
        Assert.Null(ReadSettingsFile(server).Dir);

        await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false&path=/x&isPathDefault=false&daysLimitValue=1", null);
        // Disabling ignores the sent path and days, keeping the 7 days from before.
        Assert.Equal(new ScreenshotsSettings(false, null, null, 7, true), ReadSettingsFile(server));
    }

    [Fact]
    public async Task Under_OpenIdConnect_only_enabled_is_shown_and_nothing_changes()
    {
        // Under OpenIdConnect the post changes nothing and the view hides the folder and days.
        var (server, client) = await StartWithAdministratorAsync(new
        {
            authenticationType = "OpenIdConnect",
            screenshots = new ScreenshotsSettings(true, "/tmp/shots", null, 30, true)
        });
        using var _ = server;

        await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false&path=/x&isPathDefault=false&daysLimitValue=1", null);
        var shown = JObject.Parse(await client.GetStringAsync("ui-api/screenshotsSettings"));

        Assert.True((bool)shown["enabled"]!);
        Assert.Equal(JTokenType.Null, shown["dir"]!.Type);
        Assert.Equal(JTokenType.Null, shown["keepDays"]!.Type);
        Assert.Equal(new ScreenshotsSettings(true, "/tmp/shots", null, 30, true), ReadSettingsFile(server));
    }

    [Fact]
    public async Task Setup_returns_the_deployment_file_with_the_licence()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;
        // Posts a trial first, so the setup file carries the empty licence rather than none.
        await client.PostAsync("ui-api/license", new StringContent("{\"licenseType\":\"trial\"}", Encoding.UTF8, "application/json"));

        var deploymentFile = JObject.Parse(await client.GetStringAsync("ui-api/setup"));

        Assert.Equal("", (string?)deploymentFile["license"]);
    }

    [Fact]
    public async Task Setup_download_is_an_indented_attachment_with_the_request_url()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        var response = await client.PostAsync("ui-api/setup", null);
        var text = await response.Content.ReadAsStringAsync();
        var file = JObject.Parse(text);

        Assert.Equal("attachment", response.Content.Headers.ContentDisposition?.DispositionType);
        // The file is indented by two spaces; carriage returns are removed so either line ending
        // passes.
        Assert.Contains("\n  \"server\": {", text.Replace("\r", ""));
        Assert.Equal(server.Url, (string?)file["server"]!["url"]);
        Assert.Equal("forbid", (string?)file["_override"]);
        // No licence was posted here, so the download has no licence field.
        Assert.Null(file["license"]);
    }

    [Fact]
    public async Task Check_user_tells_active_native_users_from_others()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;
        await server.Get<Oblatix.ManicTime.Server.Users.UserService>().CreateUserAsync(
            server.Get<Oblatix.ManicTime.Server.Users.UserService>().CreateUserSource("invited@example.com", lockSecret: "s"), CancellationToken.None);

        // Empty and unknown names are invalid; the lookup ignores case; an invited user with a
        // lock secret is not active yet.
        Assert.Equal("\"invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername="));
        Assert.Equal("\"ok\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=Admin@example.com"));
        Assert.Equal("\"invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=nobody@example.com"));
        Assert.Equal("\"invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=invited@example.com"));
    }

    [Fact]
    public async Task Check_user_under_Windows_authentication_needs_a_domain_name()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("authenticationType", "Windows");
            await updater.CommitAsync(CancellationToken.None);
        }

        // Under Windows authentication a name without a domain is invalid; "DOMAIN\bob" with a bad
        // password gives wrongPassword.
        Assert.Equal("\"invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=bob"));
        Assert.Equal("\"wrongPassword\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=DOMAIN%5Cbob&clientPassword=x&updateClientPassword=true"));
    }

    [Fact]
    public async Task User_without_the_operations_is_forbidden()
    {
        using var server = new TestServer();
        await server.CreateUserAsync("user@example.com", "Secret1", administrator: false);
        var client = server.Client("user@example.com", "Secret1");

        // All four endpoints refuse a non-administrator, reads included.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsync("ui-api/setup", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("ui-api/setup/checkUser?clientUsername=user@example.com")).StatusCode);
    }
}
