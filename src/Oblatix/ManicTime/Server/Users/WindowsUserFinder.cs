/*
 * Maps account names and security identifiers to WindowsUser objects through NTAccount and
 * SecurityIdentifier translation. Every WindowsUser it creates gets GetUserDetailsAsync as its
 * details delegate, so display name and email are queried only when asked for. That query goes
 * through AccountManagement against the local machine first, then the domain. Unmapped accounts
 * give null instead of an exception.
 */
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Windows;

namespace Oblatix.ManicTime.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser? Find(string username)
    {
        // Names with a backslash or an @ are used as given. A bare name such as "alice" gets the
        // machine's NetBIOS domain and a backslash put in front of it.
        string canonicalUsername = username.Contains('\\') || username.Contains('@')
            ? username
            : SharedWindowsHelper.GetMachineNetBiosDomain() + '\\' + username;

        var ntAccount = new NTAccount(canonicalUsername);
        // Translation failures such as IdentityNotMappedException derive from SystemException, so
        // an unknown name gives null.
        try
        {
            return FindByIdentityReference(
                ntAccount.Translate(typeof(SecurityIdentifier)));
        }
        catch (SystemException)
        {
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser? FindBySecurityId(string securityIdentifier)
    {
        // A string that is not a valid SID makes the SecurityIdentifier constructor throw; only
        // unmapped SIDs give null.
        return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            try
            {
                // The machine is queried before the domain, and the first result with a non-null
                // Name wins; a local account therefore hides a domain one.
                var contextTypes = new[] { ContextType.Machine, ContextType.Domain };
                foreach (var contextType in contextTypes)
                {
                    // Cancellation is only checked around each query, never during one. The
                    // exception it throws is caught below and logged, and the task then completes
                    // with null.
                    cancellationToken.ThrowIfCancellationRequested();
                    var userDetails = GetUserDetails(securityIdentifier, contextType);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (userDetails?.Name != null)
                        return userDetails;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails? GetUserDetails(string securityIdentifier, ContextType contextType)
    {
        try
        {
            using var principalContext = new PrincipalContext(contextType);
            using var userPrincipal = UserPrincipal.FindByIdentity(principalContext, securityIdentifier);
            if (userPrincipal != null)
                return new UserDetails(userPrincipal.DisplayName ?? userPrincipal.Name, userPrincipal.EmailAddress);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
    {
        try
        {
            // Translating an unknown SID throws IdentityNotMappedException, which becomes null
            // below; other errors propagate.
            var account = identityReference.Translate(typeof(NTAccount));
            return new WindowsUser(identityReference.ToString(),
                account.Value, GetUserDetailsAsync);
        }
        catch (IdentityNotMappedException)
        {
            return null;
        }
    }

    /// <summary>
    /// The Windows account of the user: by its security id when it has one, else by its name.
    /// </summary>
    public Task<WindowsUser?> FindByMatchingIdentifiersAsync(ServerUser user, CancellationToken cancellationToken)
    {
        // The platform check runs before the task starts, so on other systems the call itself
        // throws instead of returning a faulted task.
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("Windows accounts can only be looked up on Windows.");

        return Task.Run(() => string.IsNullOrEmpty(user.Sid) ? Find(user.WindowsIdentity ?? user.Username) : FindBySecurityId(user.Sid), cancellationToken);
    }
}
