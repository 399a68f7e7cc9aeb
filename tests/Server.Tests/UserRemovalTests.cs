using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

/// <summary>
/// Each test gets its own server without a web host.
/// </summary>
public class UserRemovalTests : IDisposable
{
    private readonly TestServer _server = new(start: false);
    private readonly IUserDatabase _userDatabase;

    public UserRemovalTests()
    {
        _userDatabase = _server.Get<IUserDatabase>();
    }

    public void Dispose() => _server.Dispose();

    private async Task<ServerUser> AddUserAsync(string username)
    {
        return await _userDatabase.SaveAsync(ServerUser.CreateNew("ManicTime", username, username, username), CancellationToken.None);
    }

    [Fact]
    public async Task Delete_removes_every_reference_to_the_user_and_then_the_user()
    {
        var ct = CancellationToken.None;
        var user = await AddUserAsync("ann@example.com");
        var other = await AddUserAsync("bob@example.com");
        var userId = user.UserId.ToString();
        await _server.Get<ITimelineService>().SaveTimelineAsync(new Timeline("t1", user.UserId, ChangeLogSchemas.Tag, null, []), ct);
        await _server.Get<ITimelineService>().SaveTimelineAsync(new Timeline("t2", other.UserId, ChangeLogSchemas.Tag, null, []), ct);
        await _server.Get<ServerRoleDatabase>().AddUserToRoleAsync(ServerRoleDatabase.AdministratorsRoleId, user.Username, ct);
        await _server.Get<LeaveService>().SaveAsync(new Leave("l1", user.UserId, "holiday", new DateOnly(2026, 1, 1), new DateOnly(2026, 1, 2)), ct);
        // Leave types and tag combination lists hold no user, so they must survive the delete.
        await _server.Get<LeaveTypeDatabase>().SaveAsync(new LeaveType("holiday", "Holiday"), ct);
        await _server.Get<TagCombinationListDatabase>().SaveAsync(new TagCombinationList("c1", "Work", ["work"]), ct);
        await _server.Get<NotificationService>().SaveAsync(new Notification("n1", user.UserId, "hi", DateTime.UtcNow), ct);
        // Annual leave is tied to users through the IasId string, not the UserId.
        await _server.Get<AnnualLeaveDatabase>().SaveAsync(new AnnualLeave("a1", 2026, 20, [new AnnualLeaveUserTag(user.IasId.ToString())]), ct);
        await _server.Get<AnnualLeaveDatabase>().SaveAsync(new AnnualLeave("a2", 2026, 20, [new AnnualLeaveUserTag(other.IasId.ToString())]), ct);
        await _server.Get<TeamDatabase>().SaveAsync(new Team(0, "Team", [new TeamMember(user.UserId, null), new TeamMember(other.UserId, null)]), ct);
        using (var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(ct))
        {
            // Custom work times are kept in the global settings scope, not in the user database.
            updater.SetWorkTimeCustomWorkTime([new CustomWorkTime(user.UserId, [], TimeSpan.Zero, TimeSpan.Zero), new CustomWorkTime(other.UserId, [], TimeSpan.Zero, TimeSpan.Zero)]);
            await updater.CommitAsync(ct);
        }

        // After the delete the user's own settings scope must have no root keys left.
        using (var updater = await _server.AppSettings.GetUpdaterAsync(SettingsScopes.User(user.UserId), ct))
        {
            updater.Set("theme", "dark");
            updater.Set("emailReports", new[] { new UserEmailReport("weekly", [user.UserId]) });
            await updater.CommitAsync(ct);
        }

        var screenshotsDir = _server.Get<ScreenshotsDiagnosticsService>().GetUserScreenshotsDir(userId);
        // The folder is created so the test can check that the delete removes it.
        Directory.CreateDirectory(screenshotsDir);
        using (var assignments = await _server.Get<AssignmentUpdaterFactory>().CreateAsync(ct))
        {
            assignments.Add(new Assignment(user.UserId, "work"));
            assignments.Add(new Assignment(other.UserId, "work"));
            await assignments.CommitAsync(ct);
        }

        await _server.Get<UserService>().DeleteAsync(user.UserId, ct);

        Assert.Equal(["t2"], (await _server.Get<ITimelineService>().GetTimelinesAsync(ct)).Select(a => a.TimelineKey));
        Assert.All(await _server.Get<ServerRoleDatabase>().GetAllAsync(ct), a => Assert.Empty(a.UserNames));
        Assert.Empty(await _server.Get<LeaveService>().GetAllAsync(ct));
        Assert.Single(await _server.Get<LeaveTypeDatabase>().GetAllAsync(ct));
        Assert.Single(await _server.Get<TagCombinationListDatabase>().GetAllAsync(ct));
        Assert.Empty(await _server.Get<NotificationService>().GetAllAsync(ct));
        Assert.Equal(["a2"], (await _server.Get<AnnualLeaveDatabase>().GetAllAsync(ct)).Select(a => a.Id));
        Assert.Equal([other.UserId], (await _server.Get<TeamDatabase>().GetAllAsync(ct)).Single().Members.Select(a => a.UserId));
        Assert.Equal([other.UserId], _server.AppSettings.GetSnapshot().GetWorkTimeCustomWorkTime().Select(a => a.UserId));
        using (var updater = await _server.AppSettings.GetUpdaterAsync(SettingsScopes.User(user.UserId), ct))
            Assert.Empty(updater.GetAllRootKeys());
        Assert.False(Directory.Exists(screenshotsDir));
        using (var assignments = await _server.Get<AssignmentUpdaterFactory>().CreateAsync(ct))
            Assert.Equal([other.UserId], assignments.Assignments.Select(a => a.User));
        // The user row itself must be gone, even from a query that includes users marked as
        // deleted.
        Assert.Empty(await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(user.UserId) with { IncludeMarkedAsDeleted = true }, ct));
    }

    [Fact]
    public async Task Users_marked_as_deleted_are_removed_and_deactivated_users_archived()
    {
        var ct = CancellationToken.None;
        var userService = _server.Get<UserService>();
        var marked = await _userDatabase.SaveAsync((await AddUserAsync("ann@example.com")).Delete(), ct);
        var kept = await AddUserAsync("bob@example.com");
        await _userDatabase.SaveAsync((await AddUserAsync("cid@example.com")).Delete(), ct);
        var query = UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true };

        // First pass: both users marked as deleted are removed, and only the unmarked user
        // remains.
        await userService.RemoveAllDeletedUserReferences(ct);
        Assert.Equal([kept.UserId], (await _userDatabase.GetAsync(query, ct)).Select(a => a.UserId));

        // The removed user is saved again, still marked as deleted, with a team membership and a
        // timeline, so the second pass must also clear those references.
        await _userDatabase.SaveAsync(marked, ct);
        await _server.Get<TeamDatabase>().SaveAsync(new Team(0, "Team", [new TeamMember(marked.UserId, null)]), ct);
        await _server.Get<ITimelineService>().SaveTimelineAsync(new Timeline("t1", marked.UserId, ChangeLogSchemas.Tag, null, []), ct);
        await userService.RemoveAllDeletedUserReferencesAsync(ct);
        Assert.Equal([kept.UserId], (await _userDatabase.GetAsync(query, ct)).Select(a => a.UserId));
        Assert.Empty((await _server.Get<TeamDatabase>().GetAllAsync(ct)).Single().Members);
        Assert.Empty(await _server.Get<ITimelineService>().GetTimelinesAsync(ct));

        // A token is set first so the test can see that deactivating clears it.
        await _userDatabase.SaveAsync(kept with { Token = "t" }, ct);
        var deactivated = await userService.DeactivateAsync(kept, ct);
        Assert.True(deactivated.Archived);
        Assert.Null((await _userDatabase.GetUsersAsync(ct, kept.UserId)).Single().Token);
    }
}
