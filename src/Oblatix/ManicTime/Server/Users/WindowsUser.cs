/*
 * Represents a Windows account as a user source. It is keyed by its security identifier, and its
 * account name serves as both Username and AccountName. Display name and email are fetched only on
 * request through an optional lookup delegate, bounded by a timeout, and without a delegate the
 * lookup returns null. Create builds one from a WindowsIdentity and rejects null or anonymous
 * identities.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    private readonly Func<string, CancellationToken, Task<UserDetails?>>
        _getUserDetailsBySidAsync;

    public string UserType => "Windows";

    public string UserKey { get; }

    public string Username { get; }

    public string AccountName => Username;

    public WindowsUser(string securityId, string username,
        Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        // The delegate may still be null here; GetUserDetailsAsync checks it with a
        // null-conditional call before use.
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync!;
    }
    
    public static WindowsUser Create(WindowsIdentity windowsIdentity,
        Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity == null) throw new ArgumentNullException(nameof(windowsIdentity));
        if (windowsIdentity.User == null)
            throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
        return new(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        var userDetailsTask = _getUserDetailsBySidAsync?.Invoke(UserKey, cancellationToken);
        // WaitAsync throws TimeoutException if the lookup outlasts the timeout; the timeout does
        // not stop the lookup task itself.
        return userDetailsTask != null
            ? await userDetailsTask.WaitAsync(timeout, cancellationToken).ConfigureAwait(false)
            : default;
    }

    public Task<IUserIdentifierListEntry[]> ToUserIdentifiersAsync()
    {
        // A user maps to exactly one identifier: a Windows identity built from its account name.
        return Task.FromResult<IUserIdentifierListEntry[]>([IUserIdentifier.WindowsIdentity(AccountName)]);
    }
}
