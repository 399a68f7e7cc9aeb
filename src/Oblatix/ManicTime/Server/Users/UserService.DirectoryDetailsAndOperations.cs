/*
 * Creates password-reset secrets, refreshes a stored user from the Windows domain directory, and
 * works out which operations a current user may perform on given users. Operation queries are
 * published as an event. The answer is read back from the same event object, so a handler such as
 * SetAllowedOperationsAsync must set its result while the event is being published. A directory
 * refresh first gets the machine name and a domain PrincipalContext on a worker thread. It then
 * checks the directory record and saves the merged user.
 */
using System.Runtime.Versioning;

using System.DirectoryServices.AccountManagement;

using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;

using System.Text.Json;

using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Fails with UserNotFoundException when no stored user matches the type and key.
    /// SingleOrDefault also throws if more than one matches.
    /// </summary>
    public Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        => GenerateSecret(manicTimeUser, cancellationToken);

    /// <summary>
    /// ContinueWith runs after the context task finishes, and Unwrap makes the returned task
    /// complete only when the inner database save does.
    /// </summary>
    [SupportedOSPlatform("windows")]
    Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
        => GetMachineAndContextOrThrowAsync()
        .ContinueWith(
            task =>
            {
                // Reading Result here rethrows, wrapped in an AggregateException, any failure from
                // creating the domain context.
                var (machineName, context) = task.Result;

                using var adUser = UserPrincipal.FindByIdentity(
                    context,
                    user.Username
                );

                // Every directory field checked below must be present, so a partial record stops
                // the update before anything is saved.
                if (adUser == null)
                {
                    throw new InvalidOperationException($"User {user.Username} in AD does not exist");
                }

                if (adUser.DisplayName == null)
                {
                    throw new InvalidOperationException($"AD field `DisplayName` on user {user.Username} is not set");
                }

                if (adUser.EmailAddress == null)
                {
                    throw new InvalidOperationException($"AD field `EmailAddress` on user {user.Username} is not set");
                }

                if (adUser.GivenName == null)
                {
                    throw new InvalidOperationException($"AD field `GivenName` on user {user.Username} is not set");
                }

                if (adUser.Surname == null)
                {
                    throw new InvalidOperationException($"AD field `Surname` on user {user.Username} is not set");
                }

                // The comparison is ordinal and case-sensitive, so "jdoe" against "JDoe" is
                // rejected.
                if (adUser.SamAccountName != user.Username)
                {
                    var errorMessage = $"User {user.Username} is different than in AD - {adUser.SamAccountName}"
                        + " - mappings might be incorrect";

                    throw new InvalidOperationException(errorMessage);
                }

                string firstName = adUser.GivenName.Trim();
                string lastName = adUser.Surname.Trim();
                // The name is built from the trimmed given name and surname, and the directory's
                // own DisplayName is only checked for null. For example, " Ana " and "Lee" give
                // "Ana Lee".
                string displayName = $"{firstName} {lastName}";
                string email = adUser.EmailAddress.Trim();

                // An account with no SID is saved with an empty string rather than null.
                var sid = string.Empty;
                if (adUser.Sid != null)
                {
                    sid = adUser.Sid.ToString();
                }

                // The with copy keeps every other stored field, such as secrets and ids,
                // unchanged.
                user = user with {
                    DisplayName = displayName,
                    FirstName = firstName,
                    LastName = lastName,
                    Email = email,
                    Sid = sid,
                    ActiveDirectoryName = context.Name,
                    ActiveDirectoryMachineName = machineName
                };

                return _userDatabase.SaveAsync(user, cancellationToken);
        }, cancellationToken)
        .Unwrap();

    /// <summary>
    /// Only wraps the arguments in a ManicTimeUser, and any optional value left out stays null.
    /// </summary>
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

        await _eventManager.PublishEvent(
            GetAllowedOperationsEvent.GetAllowedOperationsEventName,
            getAllowedOperationsEvent,
            cancellationToken
        );

        // This is read only after publishing completes, so it holds whatever the handler assigned,
        // keyed by user id.
        return getAllowedOperationsEvent.GetAllowedOperationsResult
        .AllowedOperations;
    }

    public async Task<bool> CheckAllowedOperationsAsync(
        ServerUser user,
        int currentUserId,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken = default)
    {
        // The single user is wrapped in a collection so the same event path answers one-user
        // checks.
        var getAllowedOperationsResult = await GetAllowedOperationsAsync([user], currentUserId, cancellationToken);

        // A user missing from the result is treated as having no allowed operations.
        if (!getAllowedOperationsResult.TryGetValue(user.UserId, out var allowedOperationSet))
        {
            return false;
        }

        return allowedOperationSet.Contains(serverUserOperation);
    }

    /// <summary>
    /// Answers GetAllowedOperationsEvent with the rules that IsOperationAllowedAsync uses.
    /// </summary>
    private async Task SetAllowedOperationsAsync(GetAllowedOperationsEvent getAllowedOperationsEvent, CancellationToken cancellationToken)
    {
        // The rules depend on the current authentication type, on whether the licence still allows
        // more users, and on who is asking.
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
        var isUserCountBelowLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        var builder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, getAllowedOperationsEvent.Request.CurrentUserId, isUserCountBelowLimit));
        getAllowedOperationsEvent.GetAllowedOperationsResult = new GetAllowedOperationsResult(builder.GetAllowedOperations(getAllowedOperationsEvent.Request.Users));
    }

    /// <summary>
    /// Stores a new password-reset secret, encrypted, with the time it was made.
    /// </summary>
    private async Task<ServerUser> GenerateSecret(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        // Looks the user up by user type and key rather than by numeric id.
        var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false))
            .SingleOrDefault() ?? throw new UserNotFoundException();

        var user = serverUser with
        {
            PasswordResetSecret = TripleDesCipher.Encrypt(_tokenGenerator.Generate()),
            PasswordResetDate = Clock.System.DateTimeNow()
        };
        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    [SupportedOSPlatform("windows")]
    private static Task<(string MachineName, PrincipalContext Context)> GetMachineAndContextOrThrowAsync()
    {
        // Creating a domain PrincipalContext contacts the domain, so it runs on the thread pool.
        // Any failure surfaces through the returned task.
        return Task.Run(() => (Environment.MachineName, new PrincipalContext(ContextType.Domain)));
    }
}
