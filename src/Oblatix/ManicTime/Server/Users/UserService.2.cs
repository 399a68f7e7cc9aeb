using System.Runtime.Versioning;

using System.DirectoryServices.AccountManagement;

using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;

using System.Text.Json;

using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.SystemInformation;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        => GenerateSecret();

    public Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        => GenerateSecret();

    public Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        => GenerateSecret();

    public Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        // Checked before the lookup starts, so a null e-mail throws straight to the caller instead
        // of coming back as a faulted task.
        email = email ?? throw new ArgumentNullException(nameof(email));

        // Single throws unless exactly one user has this id. Reading t.Result in a continuation
        // rethrows any earlier failure wrapped in an AggregateException.
        return GetUsersAsync(
            userFilter: u => u.Id == userId,
            cancellationToken: cancellationToken
        ).ContinueWith(t => t.Result.Single(), cancellationToken)
        .ContinueWith(t => {
            var user = t.Result;
            user.Email = email;

            return SaveUserAsync(user, cancellationToken);
        }, cancellationToken)
        .Unwrap();
    }

    public Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        => userStorage.RemoveAllExpiredPasswordResetsAsync(cancellationToken);

    /// <summary>
    /// Same lookup rule as the e-mail change: exactly one user with this id must exist.
    /// </summary>
    public Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
        => GetUsersAsync(
            userFilter: u => u.Id == userId,
            cancellationToken: cancellationToken
        )
        .ContinueWith(t => t.Result.Single(), cancellationToken)
        .ContinueWith(t => {
            var user = t.Result;

            user.LastMailSendError = mailError;
            return SaveUserAsync(user, cancellationToken);
        }, cancellationToken)
        .Unwrap();

    [SupportedOSPlatform("windows")]
    Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
        => GetMachineAndContextOrThrowAsync()
        .ContinueWith(
            task =>
            {
                var (machineName, context) = task.Result;

                using var adUser = UserPrincipal.FindByIdentity(
                    context,
                    user.Username
                );

                // Every required directory field is checked before anything is changed, so a
                // failure leaves the stored user untouched.
                if (adUser == null)
                {
                    var errorMessage = $"User {user.Username} in AD does not exist";
                    throw new InvalidOperationException(errorMessage);
                }

                if (adUser.DisplayName == null)
                {
                    var errorMessage = $"AD field `DisplayName` on user {user.Username} is not set";
                    throw new InvalidOperationException(errorMessage);
                }

                if (adUser.EmailAddress == null)
                {
                    var errorMessage = $"AD field `EmailAddress` on user {user.Username} is not set";
                    throw new InvalidOperationException(errorMessage);
                }

                if (adUser.GivenName == null)
                {
                    var errorMessage = $"AD field `GivenName` on user {user.Username} is not set";
                    throw new InvalidOperationException(errorMessage);
                }

                if (adUser.Surname == null)
                {
                    var errorMessage = $"AD field `Surname` on user {user.Username} is not set";
                    throw new InvalidOperationException(errorMessage);
                }

                // Plain string comparison, so it is case-sensitive. A directory match whose
                // account name differs only in case is still rejected.
                if (adUser.SamAccountName != user.Username)
                {
                    var errorMessage = $"User {user.Username} is different than in AD - {adUser.SamAccountName}"
                        + " - mappings might be incorrect";

                    throw new InvalidOperationException(errorMessage);
                }

                // Only null is rejected above, so a whitespace-only value passes and trims to an
                // empty string.
                string firstName = adUser.GivenName.Trim();
                string lastName = adUser.Surname.Trim();
                // Built from the trimmed parts rather than the directory DisplayName, e.g. " Ann "
                // and "Lee" give "Ann Lee".
                string displayName = $"{firstName} {lastName}";
                string email = adUser.EmailAddress.Trim();

                // The SID is optional. A user without one is saved with an empty string.
                var sid = string.Empty;
                if (adUser.Sid != null)
                {
                    sid = adUser.Sid.ToString();
                }

                user = user with {
                    DisplayName = displayName,
                    FirstName = firstName,
                    LastName = lastName,
                    Email = email,
                    Sid = sid,
                    ActiveDirectoryName = context.Name,
                    ActiveDirectoryMachineName = machineName
                };

                return SaveUserAsync(user, cancellationToken);
        }, cancellationToken)
        .Unwrap();

    /// <summary>
    /// The work-time settings are deleted only after the user delete completes. The continuation
    /// runs even if that delete faulted.
    /// </summary>
    Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        => userStorage.DeleteManicTimeUserAsync(user, cancellationToken)
        .ContinueWith(t => DeleteCustomWorkTimeSettingsAsync(user.Id, cancellationToken), cancellationToken)
        .Unwrap();

    /// <summary>
    /// Settings, then history exceptions, then history, one after another. Each step starts when
    /// the one before it finishes, whatever its outcome.
    /// </summary>
    Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
        => userStorage.DeleteAllCustomWorkTimeSettingsAsync(userId, cancellationToken)
        .ContinueWith(t => userStorage.DeleteAllCustomWorkTimeSettingsHistoryExceptionsAsync(userId, cancellationToken), cancellationToken)
        .Unwrap()
        .ContinueWith(t => userStorage.DeleteAllCustomWorkTimeSettingsHistoryAsync(userId, cancellationToken), cancellationToken)
        .Unwrap();

    Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        => singleTimelineOwnerCache.GetOrCreateCacheAsync(cancellationToken)
        .ContinueWith(
            timelineUsersTask => timelineUsersTask.Result.GetTimelinesForUserAsync(
                ownerId: userId,
                cancellationToken: cancellationToken
            ),
            cancellationToken
        ).Unwrap();


    public IUserSource CreateUserSource(
        string username,
        string? displayName = null,
        string? password = null,
        string? token = null,
        string? cookieSecret = null,
        string? lockSecret = null,
        string? passwordResetSecret = null
    ) => new ManicTimeUser(
        username,
        displayName,
        password,
        token,
        cookieSecret,
        lockSecret,
        passwordResetSecret
    );

    /// <summary>
    /// Reloads the user by id so the deactivation works on the stored record rather than the
    /// passed-in copy. The deactivation time is the server's local time.
    /// </summary>
    public Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        return GetUsersAsync(
            userFilter: u => u.Id == serverUser.Id,
            cancellationToken: cancellationToken
        ).ContinueWith(t => t.Result.Single(), cancellationToken)
        .ContinueWith(t => DeactivateAsync(t.Result, DateTimeOffset.Now, cancellationToken), cancellationToken)
        .Unwrap();
    }

    public Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
        => appSettings.Value.GetLicenseEnforcerInstance().IsUserCountBelowLicenseLimitAsync(cancellationToken);

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken = default)
    {
        var getAllowedOperationsRequest = new GetAllowedOperationsRequest()
        {
            Users = users,
            CurrentUserId = currentUserId
        };

        var getAllowedOperationsEvent = new GetAllowedOperationsEvent(getAllowedOperationsRequest);

        // Subscribers fill the result on the event object while the event is published, so it is
        // read only after the await.
        await eventManager.PublishEvent(
            GetAllowedOperationsEvent.GetAllowedOperationsEventName,
            getAllowedOperationsEvent,
            cancellationToken
        );

        return getAllowedOperationsEvent.GetAllowedOperationsResult
        .AllowedOperations;
    }

    public async Task<bool> CheckAllowedOperationsAsync(
        ServerUser user,
        int currentUserId,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken = default)
    {
        var getAllowedOperationsResult = await GetAllowedOperationsAsync([user], currentUserId, cancellationToken);

        // A user missing from the result is treated as having no allowed operations.
        if (!getAllowedOperationsResult.TryGetValue(user.Id, out var allowedOperationSet))
        {
            return false;
        }

        return allowedOperationSet.Contains(serverUserOperation);
    }
}
