/*
 * Runs two cleanup passes over the user store, each timed by a profiler task and cancellable. One
 * finds users marked as deleted and removes their references one at a time; the other clears
 * password resets that have no date or are more than a day old, saving each affected user
 * separately.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users {

    public partial class UserService : IUserService {

        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken) {
            using var task = Profiler.Task("UserService.RemoveAllDeletedUserReferences");

            // The query must include users marked as deleted, because only those are processed
            // below.
            var users = await _userDatabase
                .GetAsync(UserDatabaseQuery.All with {
                    IncludeMarkedAsDeleted = true
                },
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            foreach (var user in users.Where((a) => a.Deleted)) {
                await RemoveAllUserReferences(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken) {
            using var task = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync");

            var users = await _userDatabase
                .GetAsync(UserDatabaseQuery.All,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // The filter is lazy, so it runs during the loop below. A reset dated 25 hours ago
            // gives about 1.04 days and is cleared, one exactly 24 hours old gives 1 and is kept,
            // and one with no date always counts as expired.
            var resets = users.Where((a) => {
                if (a.PasswordResetSecret != null) {
                    if (a.PasswordResetDate.HasValue) {
                        var now = Clock.System.DateTimeNow();

                        var daysPassed = now.Subtract(a.PasswordResetDate.Value);

                        return daysPassed.TotalDays > 1;
                    }

                    return true;
                }

                return false;
            });

            foreach (var reset in resets) {
                // The result of RemoveResetPassword is what gets saved.
                await _userDatabase.SaveAsync(reset.RemoveResetPassword(), cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }

    }
}
