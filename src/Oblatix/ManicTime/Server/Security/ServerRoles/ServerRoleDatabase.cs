using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// Server roles as documents. An empty collection starts with Administrators, holding every
/// operation, and a default role without any.
/// </summary>
public class ServerRoleDatabase
{
    public const string AdministratorsRoleId = "administrators";
    private const string Collection = "server_roles";

    private readonly DocumentDatabase _documentDatabase;
    private readonly IUserDatabase _userDatabase;

    public ServerRoleDatabase(DocumentDatabase documentDatabase, IUserDatabase userDatabase)
    {
        _documentDatabase = documentDatabase;
        _userDatabase = userDatabase;
    }

    /// <summary>
    /// An empty collection is seeded with the two roles and saved, so this never returns an empty
    /// array.
    /// </summary>
    public async Task<ServerRole[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var roles = await _documentDatabase.GetAllAsync<ServerRole>(Collection, cancellationToken).ConfigureAwait(false);
        if (roles.Length > 0)
            return roles;

        roles =
        [
            new ServerRole(AdministratorsRoleId, "Administrators", [], false, Enum.GetValues<Operation>()),
            new ServerRole("users", "Users", [], true, [])
        ];
        foreach (var role in roles)
            await SaveAsync(role, cancellationToken).ConfigureAwait(false);
        return roles;
    }

    public Task SaveAsync(ServerRole role, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, role.Id, role, cancellationToken);
    }

    /// <summary>
    /// Returns the operations of the default roles plus those of every role that lists the name,
    /// compared case-insensitively, with duplicates removed.
    /// </summary>
    public async Task<Operation[]> GetOperationsAsync(string username, CancellationToken cancellationToken)
    {
        var roles = await GetAllAsync(cancellationToken).ConfigureAwait(false);
        return roles
            .Where(a => a.IsDefault || a.UserNames.Contains(username, StringComparer.OrdinalIgnoreCase))
            .SelectMany(a => a.Operations)
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Returns false when the user was in the role already.
    /// </summary>
    public async Task<bool> AddUserToRoleAsync(string roleId, string username, CancellationToken cancellationToken)
    {
        // Single throws when no role has this id.
        var role = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Single(a => a.Id == roleId);
        // The check ignores case. For example, "Ann" counts as present when "ann" is listed.
        if (role.UserNames.Contains(username, StringComparer.OrdinalIgnoreCase))
            return false;

        await SaveAsync(role with { UserNames = [.. role.UserNames, username] }, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// The lookup includes users marked as deleted, so their name can still be removed. An unknown
    /// id does nothing.
    /// </summary>
    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId) with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        if (user == null)
            return;

        foreach (var role in await GetAllAsync(cancellationToken).ConfigureAwait(false))
        {
            var userNames = role.UserNames.Where(a => !string.Equals(a, user.Username, StringComparison.OrdinalIgnoreCase)).ToArray();
            // Only roles whose name list changed are saved.
            if (userNames.Length != role.UserNames.Length)
                await SaveAsync(role with { UserNames = userNames }, cancellationToken).ConfigureAwait(false);
        }
    }
}
