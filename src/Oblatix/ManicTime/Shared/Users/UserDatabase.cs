using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Expressions.Values;
using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Every read loads the whole "users" collection and filters it in memory, so lookups cost the same
/// however narrow the query is.
/// </summary>
public class UserDatabase : IUserDatabase
{
    private const string Collection = "users";

    private readonly DocumentDatabase _documentDatabase;
    /// <summary>
    /// Serializes taking a new id and writing within this instance, so two concurrent saves of new
    /// users never write between each other's id fetch and save.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private readonly SemaphoreSlim _deletionProcessLock = new(1, 1);

    public UserDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var users = await _documentDatabase.GetAllAsync<ServerUser>(Collection, cancellationToken).ConfigureAwait(false);
        // The default query All keeps archived users but drops those marked as deleted.
        return users.Where(query.Matches).ToArray();
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken)
    {
        return GetAsync(UserDatabaseQuery.All, cancellationToken);
    }

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds)
    {
        return GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);
    }

    public Task<ServerUser[]> GetUsersAsync(IUserEqualToAnyOfUserIdentifiersExpression expression, CancellationToken cancellationToken)
    {
        return FindManyAsync(expression, cancellationToken);
    }

    public async Task<ServerUser[]> FindManyAsync(IUserEqualToAnyOfUserIdentifiersExpression expression, CancellationToken cancellationToken)
    {
        // Goes through All, so users marked as deleted never match.
        var users = await GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        return users.Where(expression.Matches).ToArray();
    }

    public async Task<ServerUser?> FindAsync(IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken)
    {
        var wanted = entries.ToArray();
        var users = await GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        // A user matches only if every wanted entry is among its identifying entries; an empty
        // entry list matches the first user, if any.
        return users.FirstOrDefault(user => wanted.All(entry => user.GetIdentifyingEntries().Any(entry.IsSameIdentifier)));
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // UserId 0 means a new user; the id is set on a copy, so callers must use the returned
            // user.
            if (user.UserId == 0)
                user = user with { UserId = await _documentDatabase.GetNextIdAsync(Collection, cancellationToken).ConfigureAwait(false) };

            await _documentDatabase.SaveAsync(Collection, user.UserId.ToString(), user, cancellationToken).ConfigureAwait(false);
            return user;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAsync(Collection, userId.ToString(), cancellationToken);
    }

    /// <summary>
    /// Deletion processes run one at a time.
    /// </summary>
    public async Task RunUserDeletionProcessInTransactionAsync(Func<CancellationToken, Task> process, CancellationToken cancellationToken)
    {
        await _deletionProcessLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The finally block frees the slot even when the process throws, so the next waiting
            // deletion can run.
            await process(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _deletionProcessLock.Release();
        }
    }

    public async Task RemoveUserUniqueIdentifiersAsync(IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken)
    {
        var removed = entries.ToArray();
        // Only users whose list actually shrank are rewritten, each by its own save.
        foreach (var user in await GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            var kept = user.UniqueIdentifiers.Entries.Where(a => !removed.Any(a.IsSameIdentifier)).ToArray();
            if (kept.Length != user.UniqueIdentifiers.Entries.Length)
            {
                user.UniqueIdentifiers = user.UniqueIdentifiers with { Entries = kept };
                // Each save takes the save lock on its own; this loop holds no lock between users.
                await SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public async Task<ServerUser> AddUserIdentifiersAsync(ServerUser user, IEnumerable<IUserIdentifierListEntry> entries, CancellationToken cancellationToken)
    {
        // Falls back to the given user when no stored, non-deleted record has that id.
        var stored = (await GetUsersAsync(cancellationToken, user.UserId).ConfigureAwait(false)).SingleOrDefault() ?? user;
        // Entries the stored user already has are skipped.
        var added = entries.Where(a => !stored.UniqueIdentifiers.Entries.Any(a.IsSameIdentifier)).Select(UserIdentifierListEntry.From);
        stored.UniqueIdentifiers = stored.UniqueIdentifiers with { Entries = [.. stored.UniqueIdentifiers.Entries, .. added] };
        // The Windows identity follows the last Windows identity entry and stays as it was when
        // there is none.
        stored.WindowsIdentity = stored.UniqueIdentifiers.Entries
            .LastOrDefault(a => a.UniqueIdentifier == IUserIdentifier.WindowsIdentityIdentifier)?.Value ?? stored.WindowsIdentity;
        return await SaveAsync(stored, cancellationToken).ConfigureAwait(false);
    }
}
