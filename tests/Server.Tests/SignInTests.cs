using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Users;
using Server.Shell;
using System.Net;

namespace Server.Tests;

public class SignInTests
{
    [Fact]
    public async Task Administrator_is_let_in_and_wrong_or_missing_credentials_are_refused()
    {
        using var server = new TestServer();
        await server.CreateUserAsync("admin@example.com", "Secret1", administrator: true);

        var response = await server.Client("admin@example.com", "Secret1").GetAsync("ui-api/screenshotsSettings");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"enabled\"", await response.Content.ReadAsStringAsync());

        // A wrong password, an unknown user and no credentials all give 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client("admin@example.com", "wrong").GetAsync("ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client("nobody@example.com", "Secret1").GetAsync("ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client().GetAsync("ui-api/screenshotsSettings")).StatusCode);
    }

    [Fact]
    public async Task User_archived_by_the_licence_limit_is_refused()
    {
        using var server = new TestServer();
        await server.CreateUserAsync("admin@example.com", "Secret1", administrator: true);
        // The second user goes past the trial limit and is archived, so sign-in fails with 401
        // even as an administrator.
        await server.CreateUserAsync("second@example.com", "Secret2", administrator: true);

        var response = await server.Client("second@example.com", "Secret2").GetAsync("ui-api/screenshotsSettings");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task User_outside_administrators_is_forbidden()
    {
        using var server = new TestServer();
        await server.CreateUserAsync("user@example.com", "Secret1", administrator: false);

        // Signed in but not an administrator gives 403, not 401.
        var response = await server.Client("user@example.com", "Secret1").GetAsync("ui-api/screenshotsSettings");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Adding_an_administrator_twice_adds_nothing_twice()
    {
        using var server = new TestServer(start: false);

        Assert.True(await AddAdministratorCommand.RunAsync(server.Services, "admin@example.com", "Secret1"));
        // The second run returns false and adds neither a role member nor a user, even with
        // another password.
        Assert.False(await AddAdministratorCommand.RunAsync(server.Services, "admin@example.com", "Other"));

        var administrators = (await server.Get<ServerRoleDatabase>().GetAllAsync(CancellationToken.None)).Single(a => a.Id == ServerRoleDatabase.AdministratorsRoleId);
        Assert.Equal(["admin@example.com"], administrators.UserNames);
        Assert.Single(await server.Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None));
    }
}
