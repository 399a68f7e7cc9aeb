using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

/// <summary>
/// Runs on a server without a web host and calls the services directly; each test gets its own
/// settings file and data folder.
/// </summary>
public class TimelineTests : IDisposable
{
    private static readonly DateTimeOffset Day = new(2026, 12, 1, 0, 0, 0, TimeSpan.Zero);

    private readonly TestServer _server = new(start: false);
    private readonly ITimelineService _timelineService;
    /// <summary>
    /// Set by SaveTimelinesAsync, so a test must save its timelines before it calls MergeAsync.
    /// </summary>
    private ServerUser _owner = null!;

    public TimelineTests()
    {
        _timelineService = _server.Get<ITimelineService>();
    }

    public void Dispose() => _server.Dispose();

    private static Change Tag(string id, string name, int fromHour, int toHour)
    {
        // The hours count from Day, so Tag("b", "replaced", 3, 5) covers 03:00 to 05:00 on the
        // first of December.
        var interval = new ActivityTimeInterval(Day.AddHours(fromHour), Day.AddHours(toHour)).CreateFieldValue();
        return new Change(id, new EntityValues { ["name"] = name, [interval.Key] = interval.Value });
    }

    private async Task SaveTimelinesAsync(params Timeline[] timelines)
    {
        _owner = await _server.Get<IUserDatabase>().SaveAsync(ServerUser.CreateNew("ManicTime", "ann", "ann", "Ann"), CancellationToken.None);
        foreach (var timeline in timelines)
            await _timelineService.SaveTimelineAsync(timeline with { OwnerId = _owner.UserId }, CancellationToken.None);
    }

    private async Task MergeAsync(string key, params Operation[] operations)
    {
        // The user context grants only the operations passed in, so calling with none checks the
        // authorization path; the scope ends when the merge returns.
        using (_server.Get<IUserContextScopeFactory>().Create(new UserContext(_owner, new AuthorizationToken(operations), [])))
            await _server.Get<MyTimelinesControllerService>().MergeTimelineIntoServerTagTimelineAsync(key, CancellationToken.None);
    }

    [Fact]
    public async Task Merge_moves_the_tags_into_the_server_tag_timeline_and_deletes_the_source()
    {
        // "replaced" (3 to 5) overlaps "imported" (4 to 6) and is expected to go, while "kept" (1
        // to 2) overlaps nothing and stays.
        await SaveTimelinesAsync(
            new Timeline("server", 0, ChangeLogSchemas.ServerTag, null, [Tag("a", "kept", 1, 2), Tag("b", "replaced", 3, 5)]),
            new Timeline("source", 0, ChangeLogSchemas.Tag, "laptop", [Tag("c", "imported", 4, 6)]));

        await MergeAsync("source", Operation.EditTimelines);

        var merged = await _timelineService.GetTimelineAsync("server", CancellationToken.None);
        Assert.Equal(["kept", "imported"], merged!.Entities.Select(a => (string?)a.Values["name"]));
        Assert.Null(await _timelineService.GetTimelineAsync("source", CancellationToken.None));
    }

    [Fact]
    public async Task Merge_refuses_unknown_timelines_missing_targets_the_target_itself_and_users_without_the_operation()
    {
        await SaveTimelinesAsync(
            new Timeline("server", 0, ChangeLogSchemas.ServerTag, null, []),
            new Timeline("source", 0, ChangeLogSchemas.Tag, null, []));

        // Expected failures, in order: missing operation, unknown key, merging the target into
        // itself, and then, once the target is deleted, no target at all.
        await Assert.ThrowsAsync<AuthorizationException>(() => MergeAsync("source"));
        await Assert.ThrowsAsync<NotFoundException>(() => MergeAsync("unknown", Operation.EditTimelines));
        await Assert.ThrowsAsync<OperationValidationException>(() => MergeAsync("server", Operation.EditTimelines));
        await _timelineService.DeleteTimelineAsync("server", "test");
        await Assert.ThrowsAsync<OperationValidationException>(() => MergeAsync("source", Operation.EditTimelines));
        // None of the refused merges may delete the source.
        Assert.NotNull(await _timelineService.GetTimelineAsync("source", CancellationToken.None));
    }

    [Fact]
    public async Task Error_message_names_the_timeline_its_owner_device_and_schema()
    {
        await SaveTimelinesAsync(new Timeline("t1", 0, ChangeLogSchemas.Tag, "laptop", []));
        var errorHelper = _server.Get<ErrorHelper>();
        var error = new InvalidOperationException("boom");

        var known = await errorHelper.CreateTimelineErrorMessageAsync(error, "t1", CancellationToken.None);
        var unknown = await errorHelper.CreateTimelineErrorMessageAsync(error, "t2", CancellationToken.None);

        // A known timeline adds its owner's display name, its device and its schema name after the
        // key; an unknown key gives the key alone.
        Assert.StartsWith("Error on timeline t1, Ann, laptop, Tags. System.InvalidOperationException: boom", known);
        Assert.StartsWith("Error on timeline t2. System.InvalidOperationException: boom", unknown);
    }

    [Fact]
    public async Task Timeline_lock_gives_up_after_its_timeout_and_keeps_other_timelines_free()
    {
        var locks = _server.Get<TimelineLockService>();

        // While t1 is held, a second lock on t1 must time out after 50 ms, a lock on t2 must still
        // succeed, and once t1 is released it can be taken again.
        using (await locks.LockTimelineForUpdateAsync("t1", TimeSpan.FromSeconds(1), CancellationToken.None))
        {
            await Assert.ThrowsAsync<TimeoutException>(() => locks.LockTimelineForUpdateAsync("t1", TimeSpan.FromMilliseconds(50), CancellationToken.None));
            using (await locks.LockTimelineForUpdateAsync("t2", TimeSpan.FromMilliseconds(50), CancellationToken.None))
            {
            }
        }

        using (await locks.LockTimelineForUpdateAsync("t1", TimeSpan.FromMilliseconds(50), CancellationToken.None))
        {
        }
    }
}
