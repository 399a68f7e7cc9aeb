using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Expressions.Values;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Plugins;
using Oblatix.ManicTime.Shared.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public bool CanEditUsers => true;

        /// <summary>
        /// One keyed lock is shared by every user write in this class. Delete, cleanup and the
        /// Active Directory paths all use the fixed key "0", so they wait for each other. Creation
        /// paths use keys built from the user data instead.
        /// </summary>
        private readonly AsyncLockWithKey _getOrCreateUserLock = new(externallyLockAcquisition: true);

        private readonly IUserDatabase _userDatabase;
        private readonly ServerRoleDatabase _serverRoleDatabase;
        private readonly TeamDatabase _teamDatabase;
        private readonly LeaveService _leaveService;
        private readonly LeaveTypeDatabase _leaveTypeDatabase;
        private readonly IWindowsUserFinder _windowsUserFinder;
        private readonly ITimelineService _timelineService;
        private readonly PasswordHasher _passwordHasher;
        private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ILogger<UserService> _logger;
        private readonly TokenGenerator _tokenGenerator;
        private readonly IUserContextScopeFactory _userContextScopeFactory;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly NotificationService _notificationService;
        private readonly TagCombinationListDatabase _tagCombinationListDatabase;
        private readonly AnnualLeaveDatabase _annualLeaveDatabase;
        private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
        private readonly TimeProvider _timeProvider;
        private readonly LicenseInfoProvider _licenseReader;
        private readonly EventManager _eventManager;

        public UserService(
            IUserDatabase userDatabase,
            ServerRoleDatabase serverRoleDatabase,
            TeamDatabase teamDatabase,
            LeaveService leaveService,
            LeaveTypeDatabase leaveTypeDatabase,
            IWindowsUserFinder windowsUserFinder,
            ITimelineService timelineService,
            PasswordHasher passwordHasher,
            ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
            GlobalAppSettings globalAppSettings,
            ILogger<UserService> logger,
            TokenGenerator tokenGenerator,
            IUserContextScopeFactory userContextScopeFactory,
            IMultitenancySettings multitenancySettings,
            NotificationService notificationService,
            IServiceProvider serviceProvider,
            TagCombinationListDatabase tagCombinationListDatabase,
            AnnualLeaveDatabase annualLeaveDatabase,
            AssignmentUpdaterFactory assignmentUpdaterFactory,
            TimeProvider timeProvider)
        {
            _userDatabase = userDatabase;
            _serverRoleDatabase = serverRoleDatabase;
            _teamDatabase = teamDatabase;
            _leaveService = leaveService;
            _leaveTypeDatabase = leaveTypeDatabase;
            _windowsUserFinder = windowsUserFinder;
            _timelineService = timelineService;
            _passwordHasher = passwordHasher;
            _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
            _globalAppSettings = globalAppSettings;
            _logger = logger;
            _tokenGenerator = tokenGenerator;
            _userContextScopeFactory = userContextScopeFactory;
            _multitenancySettings = multitenancySettings;
            _notificationService = notificationService;
            _tagCombinationListDatabase = tagCombinationListDatabase;
            _annualLeaveDatabase = annualLeaveDatabase;
            _assignmentUpdaterFactory = assignmentUpdaterFactory;
            _timeProvider = timeProvider;
            // This is resolved from the container once, at construction, and is not a constructor
            // parameter. If it is not registered, building this service throws.
            _licenseReader = serviceProvider.GetRequiredService<LicenseInfoProvider>();
            _eventManager = serviceProvider.GetRequiredService<EventManager>();
            _eventManager.Subscribe<GetAllowedOperationsEvent>(GetAllowedOperationsEvent.GetAllowedOperationsEventName, SetAllowedOperationsAsync);
        }

        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            // This takes the "0" key so that reference cleanup is serialized with deletes and
            // identifier rewrites.
            using var lockAcquisition = await _getOrCreateUserLock.AcquireAsync("0", cancellationToken);

            await RemoveAllDeletedUserReferences(cancellationToken);
        }

        [SupportedOSPlatform("windows")]
        public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            // If we query Active Directory for all users at once we could reach query timeout which
            // would cause syncing to be completely interrupted. In the past it happened to us that on a
            // computing equipment there were an enormous number of users which caused the query to time
            // out which caused the whole syncing to be interrupted.
            // The result of this issue was that there was no data for that computing equipment and that
            // there was no possibility that it would update because every time that computing equipment
            // syncs the same issue would occur once again.
            // Bearing that in mind here we update each user individually. If the query times out for one
            // user the rest would still be synced.

            // It is not necessary to check whether a user has changed a username because we will always
            // be using the lowest username regardless of capitalization as identified by the installation
            // of ManicTime.

            await Task.WhenAll(users.Select(UpdateUserFromActiveDirectoryAsync));

            // Each user is handled in its own try block, so one failing or timed-out lookup is
            // logged and does not fault the Task.WhenAll for the other users.
            async Task UpdateUserFromActiveDirectoryAsync(ServerUser user)
            {
                try
                {
                    // When several casings of a username may coexist, directory refresh is skipped
                    // entirely and the user's identifiers stay as they are.
                    if (_multitenancySettings.AllowMultipleUsernameCasing)
                        return;

                    var windowsUser = await _windowsUserFinder.FindByMatchingIdentifiersAsync(user, cancellationToken);

                    if (windowsUser is null)
                    {
                        // The user doesn't exist in Active Directory.
                        // Probably it is a setup that uses LDAP or another type of directory service
                        // that AD doesn't have access to.
                        return;
                    }

                    // First, we'll try to delete duplicate users, or rename them so that the update
                    // of the original known user identifier would be possible.
                    // The first part of ensuring unique identifiers is to rename usernames before
                    // any other identifier exists.

                    await RenameDuplicateUsernames(cancellationToken);

                    // Now we ensure that unique identifiers get deleted if both the user and the
                    // unique identifier user exist.
                    // It is done before the following algorithm of duplicate unique identifiers
                    // might make a mistake by deleting the wrong identifier.

                    var originalUserUniqueIdentifiers = user.UniqueIdentifiers.Entries;
                    // A user with no unique identifier entries skips the query, so nothing is
                    // marked for removal. The query also matches the username and the Windows
                    // account, so the result can include the user itself.
                    var conflictingUniqueIdentifierUsers = originalUserUniqueIdentifiers.Length is 0
                        ? []
                        : await _userDatabase.FindManyAsync(
                            new UserEqualToAnyOfUserIdentifiersExpression([
                                user.Username,
                                IUserIdentifier.WindowsIdentity(windowsUser.AccountName),
                                .. originalUserUniqueIdentifiers
                            ]),
                            cancellationToken
                        );

                    // This is a set, so an entry produced by several conflicting records is
                    // removed once.
                    var uniqueIdentifiersToRemove = new HashSet<IUserIdentifierListEntry>([]);

                    foreach (var uniqueIdentifierUser in conflictingUniqueIdentifierUsers)
                    {
                        // A record whose username equals this user's, ignoring case, counts as the
                        // same person, and its identifiers are never removed.
                        if (
                            uniqueIdentifierUser.Username is not null
                            && string.Equals(
                                uniqueIdentifierUser.Username,
                                user.Username,
                                StringComparison.InvariantCultureIgnoreCase
                            )
                        )
                        {
                            continue;
                        }

                        // A record bound to the same Windows account, ignoring case, also counts
                        // as the same person and is left untouched.
                        if (
                            uniqueIdentifierUser.WindowsIdentity is not null
                            && string.Equals(
                                uniqueIdentifierUser.WindowsIdentity,
                                windowsUser.AccountName,
                                StringComparison.InvariantCultureIgnoreCase
                            )
                        )
                        {
                            continue;
                        }

                        // Only the first entry shared with this user is taken from each
                        // conflicting record, so at most one entry per record is queued for
                        // removal.
                        var duplicateUserConflictingUniqueIdentifier = uniqueIdentifierUser.UniqueIdentifiers.Entries.Intersect(originalUserUniqueIdentifiers).FirstOrDefault();

                        // An entry is queued only when the other record has a different primary
                        // instance and some record in the result still carries that primary
                        // instance as a unique identifier.
                        if (
                            uniqueIdentifierUser.UniqueIdentifiers.PrimaryInstance != user.UniqueIdentifiers.PrimaryInstance
                            && conflictingUniqueIdentifierUsers.Any(u => u.UniqueIdentifiers.UniqueIdentifiers.Contains(uniqueIdentifierUser.UniqueIdentifiers.PrimaryInstance))
                        )
                        {
                            // The entry is copied with Source set to null. All its other fields
                            // are kept from the stored entry.
                            uniqueIdentifiersToRemove.Add(new UserIdentifierListEntry()
                            {
                                UniqueIdentifier = duplicateUserConflictingUniqueIdentifier.UniqueIdentifier,
                                Value = duplicateUserConflictingUniqueIdentifier.Value,
                                Source = null,
                                CreatedAt = duplicateUserConflictingUniqueIdentifier.CreatedAt,
                                UpdatedAt = duplicateUserConflictingUniqueIdentifier.UpdatedAt,
                                SortOrder = duplicateUserConflictingUniqueIdentifier.SortOrder,
                                Properties = duplicateUserConflictingUniqueIdentifier.Properties,
                            });
                        }
                    }

                    // This starts as the original user, so if the transaction body never assigns
                    // it, the copy-back below leaves the user unchanged.
                    ServerUser updatedUser = user;

                    await _userDatabase.RunUserDeletionProcessInTransactionAsync(
                        async cancellationToken =>
                        {
                            // The wait uses CancellationToken.None, so once the transaction has
                            // started the caller's token cannot abandon the lock wait halfway
                            // through. Inside the lambda, cancellationToken is the transaction's
                            // own token, which shadows the outer one.
                            using var lockAcquisition =
                                await _getOrCreateUserLock.AcquireAsync("0", CancellationToken.None);

                            // Removals are sent in batches of 100. For example, 250 entries give
                            // three calls with 100, 100 and 50 entries. All removals happen before
                            // the new identifiers are added, so the added ones no longer collide.
                            foreach (var uniqueIdentifiersToRemoveChunk in uniqueIdentifiersToRemove
                                         .Chunk(100)
                                         .ToArray())
                            {
                                await _userDatabase.RemoveUserUniqueIdentifiersAsync(
                                    uniqueIdentifiersToRemoveChunk,
                                    cancellationToken
                                );
                            }

                            // Only after the duplicate users are resolved should we consider changing
                            // into the new known user identifier.

                            updatedUser = await _userDatabase.AddUserIdentifiersAsync(
                                user,
                                await windowsUser.ToUserIdentifiersAsync(),
                                cancellationToken
                            );
                        },
                        cancellationToken
                    );

                    // Values are copied back onto the caller's object so that it matches the
                    // stored identifiers after the refresh.
                    user.UniqueIdentifiers = updatedUser.UniqueIdentifiers;
                    user.WindowsIdentity = updatedUser.WindowsIdentity;
                }
                catch (PlatformNotSupportedException)
                {
                    // On non-Windows hosts the lookup is skipped with an information log rather
                    // than an error.
                    _logger.LogInformation(
                        "Trying to check a user in Active Directory but the operation isn't supported on the current platform."
                    );
                }
                catch (Exception e)
                {
                    _logger.LogError(
                        e,
                        "Trying to check a user in Active Directory and it has thrown an exception"
                    );
                }
            }
        }

        [SupportedOSPlatform("windows")]
        public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
        {
            // Any failure here is logged and not rethrown, so the refresh that calls this still
            // goes on to its own identifier work.
            try
            {
                // When an updater updates a username of a user it means it doesn't have a capitalized
                // match to it in its installation-specific database. This means that duplicates might
                // occur when the user before the update already exists in a time use server database
                // under a different capitalization than the new capitalization.

                if (_multitenancySettings.AllowMultipleUsernameCasing)
                    return;

                // Duplicate capitalization of Windows users is a rare occurrence and deleting users
                // with users with different capitalization might easily cause trouble if users with
                // two capitalizations exist in Active Directory. It's possible for two users to be
                // mistakenly deleted or merged. It's safer to keep duplicates until a future occurrence
                // when they would converge to the same name.

                await _userDatabase.RunUserDeletionProcessInTransactionAsync(
                    async cancellationToken =>
                    {
                        // The lock wait ignores caller cancellation here too, so the transaction
                        // is not left half-locked.
                        using var lockAcquisition =
                            await _getOrCreateUserLock.AcquireAsync("0", CancellationToken.None);

                        // Passing null for Values builds the filter with no identifier
                        // values.
                        var windowsUsers = await _userDatabase.GetUsersAsync(
                            new UserEqualToAnyOfUserIdentifiersExpression(
                                Values: null
                            ),
                            cancellationToken
                        );
                    },
                    cancellationToken
                );
            }
            catch (Exception e)
            {
                _logger.LogError(
                    e,
                    "Trying to check a user in Active Directory and it has thrown an exception"
                );
            }
        }

        public async Task<ServerUser> GetAsync(
            IUserSource userSource,
            CancellationToken cancellationToken
        )
        {
            // This reads without taking the lock, so it can miss a user that a concurrent call is
            // still creating.
            var userFromUniqueIdentifiers = await _userDatabase.FindAsync(
                userSource.ExclusivelyIdentifyingEntries,
                cancellationToken
            );

            // This throws when no user matches the identifying entries.
            return userFromUniqueIdentifiers.ThrowIfNull();
        }
    }
}
