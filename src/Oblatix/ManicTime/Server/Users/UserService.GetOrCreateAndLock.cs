/*
 * Finds or creates server users by user type and key, and locks existing users.
 * GetOrCreateUserAsync holds a per-user lock while it queries the user database, then either
 * creates and saves a new user or saves an updated username. GetOrCreateUsersAsync runs it once
 * per source, in order. LockUserAsync encrypts a ManicTimeUser's lock secret and saves the locked
 * user, returning null when no user matches.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Licensing;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(GetOrCreateUserAsync)}");

            // The lock is keyed by type and key, so concurrent calls for the same user cannot both
            // create it; it stays held until the method returns, including the save.
            using var lockAcquisition = await _getOrCreateUserLock
                .AcquireAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken)
                .ConfigureAwait(false);


            var users = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey),
                    cancellationToken)
                .ConfigureAwait(false);


            // SingleOrDefault throws if more than one stored user matches.
            var user = users.SingleOrDefault();
            if (user == null)
            {
                // This is an exact type match, so subclasses of ManicTimeUser still go on to be
                // created.
                if (userSource.GetType() == typeof(ManicTimeUser))
                {
                    throw new UserNotFoundException();
                }

                using (Profiler.Task("CreateUser"))
                {
                    // Missing details fall back to an empty name and a null email.
                    var userDetails = await userSource
                        .GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
                    user = ServerUser.CreateNew(
                        userSource.UserType,
                        userSource.UserKey,
                        userSource.Username ?? "",
                        userDetails?.Name ?? "",
                        userDetails?.Email);

                    // For example, with a licensed UserCount of 5 and 5 non-archived users, 5 < 5
                    // is false, so the new user is saved archived.
                    if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
                    {
                        user = user.Archive();
                    }

                    user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
                    // false marks a newly created user; true marks an existing one.
                    return new GetOrCreateUserResult(user, false);
                }
            }


            // A null source username counts as empty, so it never differs from a stored empty
            // name.
            if (user.Username != (userSource.Username ?? ""))
            {
                user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.DisplayName, user.UserKey, null), cancellationToken).ConfigureAwait(false);
            }

            return new GetOrCreateUserResult(user, true);
        }


        public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(GetOrCreateUsersAsync)}");

            var result = new List<ServerUser>();

            foreach (var source in userSources)
            {
                // Each source takes its own lock; an exception for one source stops the remaining
                // sources.
                var getOrCreateResult = await GetOrCreateUserAsync(source, cancellationToken).ConfigureAwait(false);
                result.Add(getOrCreateResult.ServerUser);
            }

            return result.ToArray();
        }


        private async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
        {
            var license = _licenseReader.TryReadLicence();
            var existingUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);

            // With no readable license the limit is 1, so only the first non-archived user counts
            // as below the limit.
            return existingUsers.Length < (license?.License.UserCount ?? 1);
        }


        public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(LockUserAsync)}");

            // The cast throws for any source that is not a ManicTimeUser.
            var manicTimeUser = (ManicTimeUser)user;
            if (string.IsNullOrEmpty(manicTimeUser.LockSecret))
            {
                throw new ArgumentException("LockUser arguments are missing.");
            }

            var existingUsers = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                    cancellationToken)
                .ConfigureAwait(false);

            var existingUser = existingUsers.SingleOrDefault();
            if (existingUser == null)
            {
                return null;
            }
            // Unlike creation, this path takes no keyed lock.
            var newUser =  existingUser.Lock(TripleDesCipher.Encrypt(manicTimeUser.LockSecret));
            return await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
