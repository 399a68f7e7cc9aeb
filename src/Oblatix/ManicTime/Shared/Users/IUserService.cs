namespace Oblatix.ManicTime.Shared.Users;

public interface IUserService
{
    /// <summary>
    /// What the current user may do with each of the users, by user id.
    /// </summary>
    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken = default);
}
