using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    // The user may have changed his username in the active directory,
    // or the ManicTime server is installed on another PC than before so the users in database are now named as AD\Someone,
    // we need to fix them to Domain\Someone.
    private async Task UpdateNameFromActiveDirectory(ServerUser user,
        CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.UpdateNameFromActiveDirectory");
        // The directory is only asked under Windows authentication; any other type leaves the
        // stored user untouched.
        WindowsUser? windowsUser =
            _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
                ? _windowsUserFinder.FindBySecurityId(user.UserKey)
                : null;
        if (windowsUser == null) return;
        UserDetails? userDetails =
            await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken)
                .ConfigureAwait(false);
        // Save only when something differs; a missing directory name or e-mail never counts as a
        // change, so the stored value is kept.
        if ((userDetails?.Name != null && user.DisplayName != userDetails.Name) ||
            user.Username != windowsUser.Username ||
            (userDetails != null && userDetails.Email != null &&
             user.Email != userDetails.Email))
        {
            await _userDatabase.SaveAsync(user.Update(windowsUser.Username, userDetails?.Name ?? user.DisplayName, user.UserKey, userDetails?.Email ?? user.Email), cancellationToken).ConfigureAwait(false);
        }
    }
}
