/*
 * Deactivates or soft-deletes server users through the user database and clears data tied to a
 * user id. DeactivateAsync and DeleteAsync each load one user, save a changed copy and return or
 * pass on the saved result. DeleteAsync then hands the saved user to RemoveAllUserReferences. The
 * two helpers remove a user's custom work-time settings and delete the timelines the user owns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
            // SingleOrDefault throws if the query matches more than one user, so a type and key
            // pair is expected to be unique.
            var existingUser = serverUsers.SingleOrDefault();
            if (existingUser == null)
                return null;

            // The result of Deactivate is reassigned, and that value is what gets saved.
            existingUser = existingUser.Deactivate();
            return await _userDatabase.SaveAsync(existingUser, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.Delete");
            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(new[] { userId }), cancellationToken).ConfigureAwait(false);
            var serverUser = serverUsers.SingleOrDefault();
            // Missing or already deleted users return early, so repeating the call for the same id
            // does nothing.
            if (serverUser == null || serverUser.Deleted)
                return;

            // The deleted state is saved before references are removed, and the saved user is what
            // RemoveAllUserReferences receives.
            serverUser = await _userDatabase.SaveAsync(serverUser.Delete(), cancellationToken).ConfigureAwait(false);

            await RemoveAllUserReferences(serverUser, cancellationToken).ConfigureAwait(false);
        }

        async Task RemoveUserWorkTimesAsync(int userId, CancellationToken cancellationToken)
        {
            var filter = new CustomWorkTimeOwnerFilter { UserId = userId };
            var globalAppSettings = _globalAppSettings.GetSnapshot();
            IGlobalAppSettingsUpdater updater;
            // Only OpenIdConnect with multitenancy uses the default updater; every other setup
            // edits the global scope.
            if (globalAppSettings.AuthenticationType() == "OpenIdConnect"
                && globalAppSettings.MultitenancyEnabled())
            {
                updater = await _globalAppSettings.GetUpdaterAsync();
            }
            else
            {
                updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
            }

            using (updater)
            {
                var customWorkTimes = updater.GetWorkTimeCustomWorkTime();
                var ownedWorkTimes = customWorkTimes.Where(filter.IsOwnedWorkTimeSettings).ToArray();
                // A commit happens only when the user owns at least one entry, so nothing is
                // written otherwise.
                if (ownedWorkTimes.Any())
                {
                    customWorkTimes.RemoveRange(ownedWorkTimes);
                    updater.SetWorkTimeCustomWorkTime(customWorkTimes);
                    await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            var filter = new TimelineFilter { UserId = userId };
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
            // Timelines are deleted one at a time, each tagged with the "DeleteUser" reason.
            foreach (var timeline in timelines.Where(filter.IsOwnedTimeline))
            {
                await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
