/*
 * Single-user form of GetAllowedOperationsAsync. It wraps the user in a one-element array and
 * returns the Value of the sole entry. Single throws unless exactly one entry comes back.
 */
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public static class UserServiceExtensions
{
    public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(
        this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
    {
        var allowedOperations =
            await userService.GetAllowedOperationsAsync(new[] { user }, currentUserId, cancellationToken)
                .ConfigureAwait(false);
        return allowedOperations.Single().Value;
    }
}
