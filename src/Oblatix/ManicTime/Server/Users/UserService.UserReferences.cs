/*
 * Deletes a user and everything tied to them across the server's stores, deleting the user record
 * only after all dependent data is gone. The first stage runs inside a user context built for this
 * user and their settings scope, removing timelines, server roles, leaves, notifications, matching
 * annual leaves and, in multitenant mode, the tenant's shared data. The later steps run outside
 * that context and remove team memberships, work times, screenshots, user-scoped app settings and,
 * when multitenancy is off, this user's assignments.
 */
using System.Data.Common;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task RemoveAllUserReferences(ServerUser user, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.RemoveAllUserReferences", null))
        {
            // The context carries AuthorizationToken.NotSet and the user's settings scope, and it
            // stays open only until the multitenant block ends.
            using (_userContextScopeFactory.Create(new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))))
            {
                await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);

                await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);

                await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);

                await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

                // An annual leave is selected if any of its tags has an IasId equal to the user's
                // IasId as a string, and the whole leave is then deleted.
                var annualLeaves = (await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                .Where(x => x.UserTags.Any(y => y.IasId == user.IasId.ToString())).ToArray();

                foreach (var annualLeave in annualLeaves)
                {
                    // Each deletion passes CancellationToken.None, so the caller's token is not
                    // forwarded to these deletes.
                    await _annualLeaveDatabase.DeleteAsync(annualLeave.Id, CancellationToken.None).ConfigureAwait(false);
                }

                // In multitenant mode the user is its own tenant, so the tenant's leave types, tag
                // lists and all assignments are cleared.
                if (_multitenancySettings.Enabled)
                {
                    await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);
                    await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                    // Here every assignment is removed, not only this user's; the single-tenant
                    // branch below filters by user instead.
                    assignmentUpdater.DeleteAll();
                    await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            foreach (var team in teams)
            {
                // Only teams that contain the user are saved again, so other teams are left
                // untouched.
                if (team.Members.Any(member => member.UserId == user.UserId))
                {
                    await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
                }
            }

            await RemoveUserWorkTimesAsync(user.UserId, cancellationToken).ConfigureAwait(false);

            await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

            // Nothing changes in the user's settings scope until CommitAsync; the deletes and
            // garbage collection are staged in the updater first.
            using (var updater = await _globalAppSettings.GetUpdaterAsync(new[] { new SettingsScope("User", user.UserId.ToString()) }, cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                foreach (string key in updater.GetAllRootKeys())
                {
                    updater.Delete(key, DeleteOptions.ValueAndSender);
                }

                updater.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);

                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            if (!_multitenancySettings.Enabled)
            {
                using (var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false))
                {
                    assignmentUpdater.DeleteRange(a => a.User == user.UserId);
                    await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // If any earlier step throws, this line is never reached and the user record remains.
            await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }
    }
}
