using Oblatix.ManicTime.Shared.Expressions.Values;
using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    /// <summary>
    /// The ids come after the token so they can be passed as params.
    /// </summary>
    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    Task<ServerUser[]> GetUsersAsync(IUserEqualToAnyOfUserIdentifiersExpression expression, CancellationToken cancellationToken);

    Task<ServerUser[]> FindManyAsync(IUserEqualToAnyOfUserIdentifiersExpression expression, CancellationToken cancellationToken);

    /// <summary>
    /// Null when no user matches the entries.
    /// </summary>
    Task<ServerUser?> FindAsync(IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken);

    /// <summary>
    /// Saves the user; a new user (id 0) gets the next free id. Returns the stored user.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task RunUserDeletionProcessInTransactionAsync(Func<CancellationToken, Task> process, CancellationToken cancellationToken);

    Task RemoveUserUniqueIdentifiersAsync(IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken);

    Task<ServerUser> AddUserIdentifiersAsync(ServerUser user, IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken);
}
