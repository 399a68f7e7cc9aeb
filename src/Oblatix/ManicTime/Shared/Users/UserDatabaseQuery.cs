namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// All includes archived users and leaves out users marked as deleted.
/// </summary>
public sealed record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();

    /// <summary>
    /// Archived users are included unless this is set false; deleted users are excluded unless
    /// asked for.
    /// </summary>
    public bool IncludeArchived { get; init; } = true;

    public bool IncludeMarkedAsDeleted { get; init; }

    /// <summary>
    /// Null means any id; an empty array matches no user.
    /// </summary>
    public int[]? UserIds { get; init; }

    public string? UserType { get; init; }

    public string? UserKey { get; init; }

    public UserDatabaseQuery WithUserIds(params int[] userIds)
    {
        return this with { UserIds = userIds };
    }

    public UserDatabaseQuery WithUserId(int userId)
    {
        return WithUserIds(userId);
    }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey)
    {
        return this with { UserType = userType, UserKey = userKey };
    }

    public bool Matches(ServerUser user)
    {
        // Every criterion that is set must hold. Type and key compare by ordinal, case-sensitive
        // equality.
        return (IncludeArchived || !user.Archived)
               && (IncludeMarkedAsDeleted || !user.Deleted)
               && (UserIds == null || UserIds.Contains(user.UserId))
               && (UserType == null || user.UserType == UserType)
               && (UserKey == null || user.UserKey == UserKey);
    }
}
