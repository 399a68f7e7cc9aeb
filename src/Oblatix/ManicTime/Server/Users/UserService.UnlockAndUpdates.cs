/*
 * Loads a single user from the user database, changes it through the user's own update methods and
 * saves the result back. Unlocking requires the caller's lock secret to equal the decrypted stored
 * one; only then is the new password hashed and the token and cookie secret encrypted for storage.
 * Mail error and primary team updates look the user up by id. Active Directory name refresh
 * handles users one at a time, awaiting each before the next.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.UnlockUserAsync", null))
        {
            // A user that is not a ManicTimeUser makes this cast throw InvalidCastException.
            var manicTimeUser = (ManicTimeUser)user;

            // If any one of the four values is null or empty, this throws before the database is
            // queried.
            if (string.IsNullOrEmpty(manicTimeUser.LockSecret)
                || string.IsNullOrEmpty(manicTimeUser.Password)
                || string.IsNullOrEmpty(manicTimeUser.Token)
                || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("UnlockUser arguments are missing.");
            }

            // SingleOrDefault throws if more than one stored user shares this type and key.
            var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault();
            // Returning null here and on a secret mismatch gives the caller the same result for an
            // unknown user and a wrong secret.
            if (serverUser == null || serverUser.LockSecret == null)
            {
                return null;
            }

            if (!LockSecretMatches(TripleDesCipher.Decrypt(serverUser.LockSecret), manicTimeUser.LockSecret))
            {
                return null;
            }

            // The password is stored as a hash, while the token and cookie secret use the same
            // reversible cipher as the lock secret.
            var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);
            var encryptedToken = TripleDesCipher.Encrypt(manicTimeUser.Token);
            var encryptedCookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
            // The user returned by Unlock, not serverUser, is the one saved and returned.
            var unlocked = serverUser.Unlock(hashedPassword, encryptedToken, encryptedCookieSecret);
            return await _userDatabase.SaveAsync(unlocked, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.SetMailErrorAsync", null))
        {
            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault();
            if (user == null)
            {
                throw new ArgumentException($"User with id {userId} could not be found.");
            }

            // This is an exact, case-sensitive comparison with "ManicTime".
            if (user.UserType != "ManicTime")
            {
                throw new InvalidOperationException("Invalid user type");
            }
            // An empty lock secret is rejected here as well as a null one, while the unlock path
            // rejects only a null one.
            if (string.IsNullOrEmpty(user.LockSecret))
            {
                throw new InvalidOperationException("Invalid user active status.");
            }

            user = user.SetMailError(mailError);
            await _userDatabase.SaveAsync(user, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private static bool LockSecretMatches(string storedSecret, string providedSecret)
    {
        if (storedSecret == null || providedSecret == null)
        {
            return storedSecret == providedSecret;
        }

        // The comparison time does not depend on where the bytes first differ, and byte arrays of
        // different lengths compare as unequal.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(storedSecret),
            Encoding.UTF8.GetBytes(providedSecret));
    }

    public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.SetPrimaryTeamAsync", null))
        {
            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault();
            if (user == null)
            {
                // A missing user yields null here, whereas SetMailErrorAsync throws.
                return null;
            }

            user = user.SetPrimaryTeamId(primaryTeamId);
            return await _userDatabase.SaveAsync(user, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    public async Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.UpdateNamesFromActiveDirectory", null))
        {
            // An exception for one user stops the loop, so later users are left unchanged.
            foreach (var user in users)
            {
                await UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
