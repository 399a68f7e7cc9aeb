using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class TeamTests : IDisposable
{
    /// <summary>
    /// The server is not started; tests that need the startup services start them themselves.
    /// </summary>
    private readonly TestServer _server = new(start: false);
    private readonly IUserDatabase _userDatabase;
    private readonly TeamDatabase _teamDatabase;

    public TeamTests()
    {
        _userDatabase = _server.Get<IUserDatabase>();
        _teamDatabase = _server.Get<TeamDatabase>();
    }

    public void Dispose() => _server.Dispose();

    private Task<ServerUser> AddUserAsync(string username)
    {
        return _userDatabase.SaveAsync(ServerUser.CreateNew("ManicTime", username, username, username), CancellationToken.None);
    }

    private async Task<int?> PrimaryTeamOfAsync(ServerUser user)
    {
        return (await _userDatabase.GetUsersAsync(CancellationToken.None, user.UserId)).Single().PrimaryTeamId;
    }

    [Fact]
    public async Task Saving_a_team_sets_primary_teams_through_the_started_services()
    {
        var ann = await AddUserAsync("ann");
        // Set before the services start; the static value stays in place for later tests in the
        // process.
        StorageConfigurationStartupService.DefaultProviderName = "SQLite";
        var controller = _server.Get<StartupServiceController>();
        await controller.StartAllServicesAsync(CancellationToken.None);

        var team = await _teamDatabase.SaveAsync(new Team(0, "A", [new TeamMember(ann.UserId, null)]), CancellationToken.None);
        // Primary teams are set in the background, so each check waits two seconds first.
        await Task.Delay(TimeSpan.FromSeconds(2));
        Assert.Equal(team.TeamId, await PrimaryTeamOfAsync(ann));

        await _teamDatabase.SaveAsync(team.RemoveMember(ann.UserId), CancellationToken.None);
        await Task.Delay(TimeSpan.FromSeconds(2));
        Assert.Null(await PrimaryTeamOfAsync(ann));

        // Stops the services before the server is disposed, so no update runs afterwards.
        await controller.StopAllServicesAsync(TimeSpan.FromSeconds(5), CancellationToken.None);
    }

    [Fact]
    public async Task Primary_team_is_kept_while_it_can_be_primary_and_never_comes_from_an_environment_membership()
    {
        var ann = await AddUserAsync("ann");
        var bob = await AddUserAsync("bob");
        await _teamDatabase.SaveAsync(new Team(0, "A", [new TeamMember(ann.UserId, null), new TeamMember(bob.UserId, "laptop")]), CancellationToken.None);
        var second = await _teamDatabase.SaveAsync(new Team(0, "B", [new TeamMember(ann.UserId, null)]), CancellationToken.None);
        // Ann belongs to both teams; B is set explicitly and must survive the update.
        await _userDatabase.SaveAsync(ann.SetPrimaryTeamId(second.TeamId), CancellationToken.None);

        await _server.Get<PrimaryTeamUpdater>().UpdateAsync(CancellationToken.None);

        Assert.Equal(second.TeamId, await PrimaryTeamOfAsync(ann));
        // Bob's only membership is tied to an environment, so he gets no primary team.
        Assert.Null(await PrimaryTeamOfAsync(bob));
    }

    [Fact]
    public void Items_are_grouped_by_their_users_primary_team_and_items_without_one_dropped()
    {
        var team = new Team(1, "A", []);
        var users = new Dictionary<string, ServerUser>
        {
            ["ann"] = ServerUser.CreateNew("ManicTime", "ann", "ann", "Ann").SetPrimaryTeamId(1),
            ["bob"] = ServerUser.CreateNew("ManicTime", "bob", "bob", "Bob"),
            ["cid"] = ServerUser.CreateNew("ManicTime", "cid", "cid", "Cid").SetPrimaryTeamId(9)
        };

        // "nobody" has no user, bob has no primary team and cid's team 9 is not in the map, so
        // only ann's two items form a group.
        var groups = new[] { "ann", "bob", "cid", "ann", "nobody" }
            .GroupByPrimaryTeam(a => users.GetValueOrDefault(a), new Dictionary<int, Team> { [1] = team })
            .ToArray();

        Assert.Equal(team, Assert.Single(groups).Key);
        Assert.Equal(["ann", "ann"], groups[0]);
    }

    [Fact]
    public async Task Visible_users_follow_the_rules_of_the_current_user()
    {
        var ann = await AddUserAsync("ann");
        var bob = await AddUserAsync("bob");
        var cid = await AddUserAsync("cid");
        await _teamDatabase.SaveAsync(new Team(0, "A", [new TeamMember(ann.UserId, null, [Operation.ViewUsers]), new TeamMember(bob.UserId, null)]), CancellationToken.None);
        var checker = _server.Get<VisibleUsersChecker>();
        var scopes = _server.Get<IUserContextScopeFactory>();

        async Task<int[]> VisibleAsync(ServerUser user, Operation[] operations, int[]? ids)
        {
            // The scope makes the user current for the query and ends right after it.
            using (scopes.Create(new UserContext(user, new AuthorizationToken(operations), [])))
                return (await checker.GetUsersVisibleToCurrentUserAsync(ids)).Select(a => a.UserId).Order().ToArray();
        }

        // An empty id list gives an empty result, whatever the user may see.
        Assert.Empty(await VisibleAsync(ann, [], []));
        // A user always sees itself without any operation.
        Assert.Equal([cid.UserId], await VisibleAsync(cid, [], [cid.UserId]));
        // A global ViewUsers shows every requested user; the unknown id 99 is dropped.
        Assert.Equal([ann.UserId, bob.UserId, cid.UserId], await VisibleAsync(cid, [Operation.ViewUsers], [ann.UserId, bob.UserId, cid.UserId, 99]));
        // Ann's ViewUsers comes from her team membership, so she sees her team; bob has none and
        // sees only himself.
        Assert.Equal([ann.UserId, bob.UserId], await VisibleAsync(ann, [], null));
        Assert.Equal([bob.UserId], await VisibleAsync(bob, [], null));

        using (var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync())
        {
            // With multitenancy on, even a global ViewUsers leaves ann seeing only herself.
            updater.Set("multitenancy.enabled", true);
            await updater.CommitAsync(CancellationToken.None);
        }

        Assert.Equal([ann.UserId], await VisibleAsync(ann, [Operation.ViewUsers], null));
        Assert.Empty(await VisibleAsync(ann, [Operation.ViewUsers], [bob.UserId]));
    }
}
