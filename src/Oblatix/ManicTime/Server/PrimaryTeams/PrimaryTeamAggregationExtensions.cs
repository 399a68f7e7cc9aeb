/*
 * Groups items by a primary team taken from an associated user or from a team selector. Items
 * whose team cannot be resolved are dropped rather than grouped under null. The first overload
 * looks up the user's PrimaryTeamId in the dictionary and delegates to the second.
 */
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamAggregationExtensions
{
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, ServerUser?> getUser,
        IReadOnlyDictionary<int, Team> teamById)
    {
        return source.GroupByPrimaryTeam(a =>
        {
            var primaryTeamId = getUser(a)?.PrimaryTeamId;

            // An id missing from the dictionary is treated like having no primary team.
            return primaryTeamId == null ? null : teamById.GetValueOrDefault(primaryTeamId.Value);
        });
    }

    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, Team?> getPrimaryTeam)
    {
        return source
            .Select(a => new
            {
                Item = a,
                Team = getPrimaryTeam(a)
            })
            .Where(a => a.Team != null)
            .GroupBy(a => a.Team!, a => a.Item);
    }
}
