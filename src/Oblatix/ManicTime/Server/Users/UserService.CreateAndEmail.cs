/*
 * Changes a stored user's email, decides whether an operation on a user is allowed, and creates
 * new "ManicTime" users. The email change loads the user by id and rewrites fields according to
 * the user type. If a password is set, it also resets that password with two freshly generated,
 * encrypted tokens before saving. Both the permission check and user creation ask whether the user
 * count is below the license limit; a user created at or over the limit is saved archived rather
 * than rejected.
 */
using Autofac;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Users;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Licensing;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.ChangeUserEmailAsync", null);
            var users = await _userDatabase
                .GetAsync(
                    UserDatabaseQuery
                    .All
                    .WithUserIds(userId),
                    cancellationToken)
                .ConfigureAwait(false);

            // SingleOrDefault yields null for no match but throws if the query returns more than
            // one user.
            var user = users
                .SingleOrDefault();

            if (user == null)
            {
                throw new NotFoundException($"User with id {userId} could not be found.");
            }

            // For "ManicTime" users the email becomes the username and, lowercased, the user key;
            // "Windows" users keep their username and key and only the stored email changes. Any
            // other type throws.
            user = user.UserType switch
            {
                "ManicTime" => user.Update(email, user.DisplayName, email.ToLowerInvariant(), null),

                // for Windows user, only change stored email
                "Windows" => user.Update(user.Username, user.DisplayName, user.UserKey, email),

                _ => throw new UserNotFoundException()
            };

            // A user with a password goes through ResetPasswordHard, which is given the current
            // password and two new tokens, each encrypted.
            if (user.Password != null)
            {
                user = user.ResetPasswordHard(
                   user.Password,
                   TripleDesCipher.Encrypt(_tokenGenerator.Generate()),
                   TripleDesCipher.Encrypt(_tokenGenerator.Generate()));
            }

            // Saves with CancellationToken.None, so the caller's token cannot cancel the write
            // once it starts.
            await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
            _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
        }

        public async Task<bool> IsOperationAllowedAsync(
            int currentUserId,
            ServerUser user,
            ServerUserOperation serverUserOperation,
            CancellationToken cancellationToken)
        {
            var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
            var isUserCountBelowLimit = await this.IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
            // Allowed operations depend on authentication type, who is acting, and license
            // headroom; the result is true only if the requested operation is in that set.
            var builder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isUserCountBelowLimit));
            return builder.GetAllowedOperations(user).Contains(serverUserOperation);
        }

        public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.CreateUserAsync", null);
            // Any source that is not a ManicTimeUser fails here with an invalid cast.
            var source = (ManicTimeUser)manicTimeUser;
            if (string.IsNullOrEmpty(source.LockSecret) || string.IsNullOrEmpty(source.Username) || !source.ValidateEmail())
            {
                throw new ArgumentException("CreateUser arguments are invalid or missing.");
            }

            // Only the encrypted form of the lock secret is stored on the new user.
            var lockSecretHash = TripleDesCipher.Encrypt(source.LockSecret);

            ServerUser newUser = ServerUser.CreateNew(
                   "ManicTime",
                   source.UserKey,
                   source.Username,
                   source.DisplayName,
                   null,
                   null,
                   null,
                   null,
                   lockSecretHash,
                   (int)UserType.Manictime,
                   null
                   );

            bool isUserCountBelowLimit = await this.IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
            // Over the license limit the user is still created, but archived.
            if (!isUserCountBelowLimit)
            {
                //Pokud není licence, archivuj uživatele
                newUser = newUser.Archive();
            }

            return await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
