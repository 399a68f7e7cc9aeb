using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Shared.Teams;

public sealed record Team(int TeamId, string Name, TeamMember[] Members)
{
    public Team RemoveMember(int userId)
    {
        return this with { Members = Members.Where(a => a.UserId != userId).ToArray() };
    }
}

/// <summary>
/// A user in a team, optionally only for one of its environments (devices). Operations are what
/// the member may do with the other members of the team.
/// </summary>
public sealed record TeamMember(int UserId, string? EnvironmentId, Operation[]? Operations = null);
