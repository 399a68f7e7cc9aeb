using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user signs in from: its type and key identify the stored user.
/// </summary>
public interface IUserSource
{
    string UserType { get; }

    string UserKey { get; }

    string Username { get; }

    IEnumerable<IUserIdentifierListEntry> ExclusivelyIdentifyingEntries =>
    [
        IUserIdentifier.Create(IUserIdentifier.UserTypeIdentifier, UserType),
        IUserIdentifier.Create(IUserIdentifier.UserKeyIdentifier, UserKey)
    ];

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}
