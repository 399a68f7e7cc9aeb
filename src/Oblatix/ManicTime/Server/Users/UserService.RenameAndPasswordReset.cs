/*
 * Renames users who share a username and resets user passwords. Usernames are grouped
 * case-insensitively, and only ManicTime and Windows users are considered. In each group one user
 * keeps the name and the others get an "_old" suffix. Both reset paths hash the new password,
 * encrypt the token and cookie secret with TripleDesCipher, and save the updated user. The
 * standard reset also requires a matching reset secret; the hard reset only requires that the user
 * exists.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task RenameDuplicateUsernames(CancellationToken cancellationToken) {
			using(Profiler.Task(nameof(UserService) + "." + nameof(this.RenameDuplicateUsernames))) {
				var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
				var manicTimeOrWindowsUsers = users.Where(x => x.Type is (int) UserType.Manictime or (int) UserType.Windows);
                var usernameToManicTimeOrWindowsUsers = manicTimeOrWindowsUsers
					.GroupBy(x => x.Username, StringComparer.OrdinalIgnoreCase)
					.ToDictionary(x => x.Key, x => x.ToArray());
				var duplicateUsernames = usernameToManicTimeOrWindowsUsers.Where(x => x.Value.Length > 1);
				foreach (var (username, candidates) in duplicateUsernames) {
					// The settings snapshot is read once per duplicate group. A Windows account is
					// looked up only when the authentication type is "Windows"; otherwise the
					// first candidate is kept.
					var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(username) : null;

					// The kept user is the candidate whose UserKey matches the Windows account. If
					// no candidate or more than one matches, or no account was found, the first
					// candidate is kept.
					var activeUser = windowsUser != null ? (candidates.SingleOrDefault(x => x.UserKey == windowsUser.UserKey) ?? candidates[0]) : candidates[0];
					int number = 0;
					foreach (var duplicateUser in candidates.Where(x => x != activeUser)) {
						// For example, with three users named "bob", the two not kept become
						// "bob_old" and "bob_old1". Each suffix is appended to that user's own
						// casing of the name.
						var newName = duplicateUser.Username + "_old" + (number == 0 ? "" : number.ToString());

						ApplicationLog.WriteInfo("User with id " + duplicateUser.UserId + " renamed from " + duplicateUser.Username + " to " + newName + ".");
						await _userDatabase.SaveAsync(duplicateUser.Update(newName, duplicateUser.DisplayName, duplicateUser.UserKey), cancellationToken).ConfigureAwait(false);
						number++;
					}
				}
			}

		}

		public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser,
			CancellationToken cancellationToken) {
			using (Profiler.Task(nameof(UserService) + "." + nameof(this.ResetPasswordAsync))) {
				// All four values are required for a reset; if any is null or empty, the method
				// throws instead of returning null.
				if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || string.IsNullOrEmpty(manicTimeUser.Password) ||
				    string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
					throw new ArgumentException("ResetPassword arguments are missing.");
                var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
				var serverUser = serverUsers.SingleOrDefault();
				// Returns null when no user matches or the stored secret is absent. It also
				// returns null when the decrypted stored secret differs from the supplied one.
				// SingleOrDefault throws if more than one user matches.
				if (serverUser?.PasswordResetSecret == null || !SecretsEqual(TripleDesCipher.Decrypt(serverUser.PasswordResetSecret), manicTimeUser.PasswordResetSecret))
					return null; // The request has expired so we should not use it anymore. So we do not throw an exception.

				var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
                var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
                var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

				var user = serverUser.ResetPassword(passwordHash, token, cookieSecret);
				return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
			}
		}
		public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser,
			CancellationToken cancellationToken) {
			using (Profiler.Task(nameof(UserService) + "." + nameof(this.ResetPasswordHardAsync))) {
				// Unlike ResetPasswordAsync, no reset secret is checked, so any existing user with
				// this type and key is reset.
				if (string.IsNullOrEmpty(manicTimeUser.Password) ||
					string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
					throw new ArgumentException("ResetPasswordHard arguments are missing.");
                var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
				var serverUser = serverUsers.SingleOrDefault();
				if (serverUser == null)
					return null; 

				var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
                var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
                var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

				var user = serverUser.ResetPasswordHard(passwordHash, token, cookieSecret);
				return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// If both values are null this returns true, and if only one is null it returns false.
		/// Otherwise it compares the UTF-8 bytes with FixedTimeEquals, so the comparison time does
		/// not depend on where the first differing byte is.
		/// </summary>
		private static bool SecretsEqual(string? expected, string? actual) {
			if (expected == null || actual == null)
				return expected == actual;
			return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(actual));
		}
	}
}
