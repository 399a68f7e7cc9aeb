using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public class LicenseTests
{
    /// <summary>
    /// Each test gets its own server with one administrator and disposes it with using.
    /// </summary>
    private static async Task<(TestServer Server, HttpClient Client)> StartWithAdministratorAsync()
    {
        var server = new TestServer();
        await server.CreateUserAsync("admin@example.com", "Secret1", administrator: true);
        return (server, server.Client("admin@example.com", "Secret1"));
    }

    private static Task<HttpResponseMessage> PostAsync(HttpClient client, string json)
    {
        return client.PostAsync("ui-api/license", new StringContent(json, Encoding.UTF8, "application/json"));
    }

    [Fact]
    public async Task Fresh_server_is_in_trial_with_the_user_limit()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        var license = JObject.Parse(await client.GetStringAsync("ui-api/license"));

        Assert.Equal("trial", (string?)license["licenseType"]);
        // A fresh trial reports exactly the trial user count as its quantity.
        Assert.Equal(LicenseInfoProvider.TrialUserCount, (int?)license["quantity"]);
    }

    [Fact]
    public async Task Every_key_check_is_invalid()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        var withKey = JObject.Parse(await client.GetStringAsync("ui-api/license/check?licenseName=Some&licenseKey=ABCDE-FGHIJ"));
        var withoutKey = JObject.Parse(await client.GetStringAsync("ui-api/license/check"));

        Assert.Equal("Invalid", (string?)withKey["errorMessage"]);
        Assert.Equal("Invalid", (string?)withoutKey["errorMessage"]);
    }

    [Fact]
    public async Task Trial_post_stores_the_empty_key_and_keeps_other_client_settings()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;
        // Stores an unrelated client setting first, to show that posting the licence keeps it.
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
        {
            updater.SetClientSettings(new ClientSettingsDto(new DynamicSettings(null).Update("Other", 5).Serialize()));
            await updater.CommitAsync(CancellationToken.None);
        }

        var response = await PostAsync(client, "{\"licenseType\":\"trial\"}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var global = new DynamicSettings(server.AppSettings.GetSnapshot().GetClientSettings().Global);
        // A trial stores an empty licence string, not null.
        Assert.Equal("", global.Get<ClientSettingsLicensingDto>("License")!.License);
        Assert.Equal(5, global.Get<int>("Other"));
        // The same empty licence is written to the deployment file under Data.
        var deploymentFile = JObject.Parse(File.ReadAllText(Path.Combine(server.Dir, "Data", "DeploymentFile.json")));
        Assert.Equal("", (string?)deploymentFile["License"]);
        Assert.Equal("trial", (string?)JObject.Parse(await client.GetStringAsync("ui-api/license"))["licenseType"]);
    }

    [Fact]
    public async Task Refused_key_and_unknown_licence_type_write_nothing()
    {
        var (server, client) = await StartWithAdministratorAsync();
        using var _ = server;

        var refused = await PostAsync(client, "{\"licenseType\":\"license\",\"licenseName\":\"X\",\"licenseKey\":\"Y\"}");
        var unknown = await PostAsync(client, "{\"licenseType\":\"other\"}");

        // A refused key fails, while an unknown type answers OK; neither writes the deployment
        // file or any client settings.
        Assert.False(refused.IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.OK, unknown.StatusCode);
        Assert.False(File.Exists(Path.Combine(server.Dir, "Data", "DeploymentFile.json")));
        Assert.Null(server.AppSettings.GetSnapshot().GetClientSettings().Global);
    }

    [Fact]
    public async Task User_without_EditSettings_gets_nothing_and_may_not_post()
    {
        using var server = new TestServer();
        await server.CreateUserAsync("user@example.com", "Secret1", administrator: false);
        var client = server.Client("user@example.com", "Secret1");

        var license = await client.GetStringAsync("ui-api/license");
        var check = JObject.Parse(await client.GetStringAsync("ui-api/license/check?licenseName=Some&licenseKey=K"));
        var post = await PostAsync(client, "{\"licenseType\":\"trial\"}");

        // Reads from a non-administrator give a JSON null body and a null error rather than 403;
        // only the post is forbidden.
        Assert.Equal("null", license);
        Assert.Equal(JTokenType.Null, check["errorMessage"]!.Type);
        Assert.Equal(HttpStatusCode.Forbidden, post.StatusCode);
    }
}
