using Oblatix.ManicTime.Server.Users;

namespace Oblatix.ManicTime.Shared.Users;

public interface IWindowsUserFinder
{
    /// <summary>
    /// Null when no account matches.
    /// </summary>
    WindowsUser? Find(string username);

    WindowsUser? FindBySecurityId(string securityIdentifier);

    Task<WindowsUser?> FindByMatchingIdentifiersAsync(ServerUser user, CancellationToken cancellationToken);
}
