using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class PrimaryTeamUpdaterSchedulerTests : IDisposable
{
    /// <summary>
    /// The server is not started, so only the scheduler under test runs updates.
    /// </summary>
    private readonly TestServer _server = new(start: false);

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task Schedules_before_the_run_make_one_run_and_stop_cancels_the_waiting_one()
    {
        var userDatabase = _server.Get<IUserDatabase>();
        var ann = await userDatabase.SaveAsync(ServerUser.CreateNew("ManicTime", "ann", "ann", "Ann"), CancellationToken.None);
        var team = await _server.Get<TeamDatabase>().SaveAsync(new Team(0, "A", [new TeamMember(ann.UserId, null)]), CancellationToken.None);
        var scheduler = _server.Get<PrimaryTeamUpdaterScheduler>();

        // Both schedules come before any run; the later, shorter delay replaces the earlier one.
        scheduler.Schedule(TimeSpan.FromMilliseconds(400));
        scheduler.Schedule(TimeSpan.FromMilliseconds(10));
        await Task.Delay(200);
        Assert.Equal(team.TeamId, (await userDatabase.GetUsersAsync(CancellationToken.None, ann.UserId)).Single().PrimaryTeamId);
        // Saving the earlier copy clears the primary team; it stays null after 500 ms, so the 400
        // ms schedule never ran.
        await userDatabase.SaveAsync(ann, CancellationToken.None);
        await Task.Delay(500);
        Assert.Null((await userDatabase.GetUsersAsync(CancellationToken.None, ann.UserId)).Single().PrimaryTeamId);

        scheduler.Schedule(TimeSpan.FromMilliseconds(200));
        // Stopping cancels the pending 200 ms run, so the team is never set again.
        await scheduler.StopAsync();
        await Task.Delay(400);
        Assert.Null((await userDatabase.GetUsersAsync(CancellationToken.None, ann.UserId)).Single().PrimaryTeamId);
    }
}
