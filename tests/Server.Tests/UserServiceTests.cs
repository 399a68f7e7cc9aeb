using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class UserServiceTests : IDisposable
{
    private readonly TestServer _server = new(start: false);
    private readonly UserService _userService;
    private readonly IUserDatabase _userDatabase;

    public UserServiceTests()
    {
        _userService = _server.Get<UserService>();
        _userDatabase = _server.Get<IUserDatabase>();
    }

    public void Dispose() => _server.Dispose();

    private async Task<ServerUser> StoredAsync(string username)
    {
        return (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", username), CancellationToken.None)).Single();
    }

    /// <summary>
    /// Giving a password also sets the token to "token" and the cookie secret to "cookie"; without
    /// a password both stay null.
    /// </summary>
    private ManicTimeUser Source(string username, string? password = null, string? lockSecret = null, string? passwordResetSecret = null)
    {
        return (ManicTimeUser)_userService.CreateUserSource(username, password: password, token: password == null ? null : "token",
            cookieSecret: password == null ? null : "cookie", lockSecret: lockSecret, passwordResetSecret: passwordResetSecret);
    }

    /// <summary>
    /// External user source that always returns the details it was built with.
    /// </summary>
    private sealed class ExternalUser(string key, string username, UserDetails details) : IUserSource
    {
        public string UserType => "External";

        public string UserKey => key;

        public string Username => username;

        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult<UserDetails?>(details);
    }

    [Fact]
    public async Task Invited_user_is_activated_only_with_its_lock_secret_and_can_be_locked_again()
    {
        await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "invite"), CancellationToken.None);
        var invited = await StoredAsync("ann@example.com");
        // Secrets are stored encrypted, so the test decrypts them to compare.
        Assert.Equal("invite", TripleDesCipher.Decrypt(invited.LockSecret!));

        // A wrong lock secret gives null and leaves the user locked.
        Assert.Null(await _userService.UnlockUserAsync(Source("ann@example.com", "Secret1", lockSecret: "other"), CancellationToken.None));
        var unlocked = await _userService.UnlockUserAsync(Source("ann@example.com", "Secret1", lockSecret: "invite"), CancellationToken.None);

        // Unlocking clears the lock secret, stores the password as a hash, and stores the token
        // and cookie secret encrypted.
        Assert.Null(unlocked.LockSecret);
        Assert.True(_server.Get<PasswordHasher>().VerifyHashedPassword(unlocked.Password!, "Secret1"));
        Assert.Equal("token", TripleDesCipher.Decrypt(unlocked.Token!));
        Assert.Equal("cookie", TripleDesCipher.Decrypt(unlocked.CookieSecret!));

        var locked = await _userService.LockUserAsync(Source("ann@example.com", lockSecret: "again"), CancellationToken.None);
        Assert.Equal("again", TripleDesCipher.Decrypt(locked!.LockSecret!));
    }

    [Fact]
    public async Task Creation_refuses_missing_lock_secret_or_malformed_email_and_archives_over_the_limit()
    {
        // Creation needs a lock secret and a username that is an email address; otherwise it
        // throws ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => _userService.CreateUserAsync(Source("ann@example.com"), CancellationToken.None));
        await Assert.ThrowsAsync<ArgumentException>(() => _userService.CreateUserAsync(Source("not-an-email", lockSecret: "s"), CancellationToken.None));

        var first = await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "s"), CancellationToken.None);
        var second = await _userService.CreateUserAsync(Source("bob@example.com", lockSecret: "s"), CancellationToken.None);

        // Under this server's limit, the first user stays active and the second is archived.
        Assert.False(first.Archived);
        Assert.True(second.Archived);
    }

    [Fact]
    public async Task Password_reset_needs_the_stored_secret_and_expires_after_a_day()
    {
        await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "s"), CancellationToken.None);
        var forgotten = await _userService.ForgetPasswordAsync(Source("ann@example.com"), CancellationToken.None);
        var secret = TripleDesCipher.Decrypt(forgotten.PasswordResetSecret!);
        Assert.NotNull(forgotten.PasswordResetDate);

        // A wrong reset secret gives null and leaves the password unchanged.
        Assert.Null(await _userService.ResetPasswordAsync(Source("ann@example.com", "New1", passwordResetSecret: "wrong"), CancellationToken.None));
        var reset = await _userService.ResetPasswordAsync(Source("ann@example.com", "New1", passwordResetSecret: secret), CancellationToken.None);
        Assert.True(_server.Get<PasswordHasher>().VerifyHashedPassword(reset!.Password!, "New1"));
        Assert.Null(reset.PasswordResetSecret);

        // The hard reset sets the password without any reset secret.
        var hard = await _userService.ResetPasswordHardAsync(Source("ann@example.com", "New2"), CancellationToken.None);
        Assert.True(_server.Get<PasswordHasher>().VerifyHashedPassword(hard!.Password!, "New2"));

        // Three resets: 25 hours old, undated and 23 hours old. The first two are expected to be
        // removed and the last kept, which puts the cutoff between 23 and 25 hours.
        var stale = await _userDatabase.SaveAsync(hard with { PasswordResetSecret = "x", PasswordResetDate = DateTime.Now.AddHours(-25) }, CancellationToken.None);
        var undated = await _userService.CreateUserAsync(Source("bob@example.com", lockSecret: "s"), CancellationToken.None);
        await _userDatabase.SaveAsync(undated with { PasswordResetSecret = "x" }, CancellationToken.None);
        var fresh = await _userService.CreateUserAsync(Source("cid@example.com", lockSecret: "s"), CancellationToken.None);
        await _userDatabase.SaveAsync(fresh with { PasswordResetSecret = "x", PasswordResetDate = DateTime.Now.AddHours(-23) }, CancellationToken.None);

        await _userService.RemoveAllExpiredPasswordResetsAsync(CancellationToken.None);

        Assert.Null((await StoredAsync("ann@example.com")).PasswordResetSecret);
        Assert.Null((await StoredAsync("bob@example.com")).PasswordResetSecret);
        Assert.Equal("x", (await StoredAsync("cid@example.com")).PasswordResetSecret);
    }

    [Fact]
    public async Task Email_change_moves_a_native_users_name_and_only_the_email_of_others()
    {
        var native = await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "s"), CancellationToken.None);
        var windows = await _userDatabase.SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-21", "DOMAIN\\bob", "Bob"), CancellationToken.None);

        await _userService.ChangeUserEmailAsync(native.UserId, "Anna@Example.com", CancellationToken.None);
        await _userService.ChangeUserEmailAsync(windows.UserId, "bob@example.com", CancellationToken.None);

        var changed = await StoredAsync("anna@example.com");
        Assert.Equal("Anna@Example.com", changed.Username);
        var windowsChanged = (await _userDatabase.GetUsersAsync(CancellationToken.None, windows.UserId)).Single();
        // A Windows user keeps its username and key, and only its Email changes.
        Assert.Equal(("DOMAIN\\bob", "S-1-5-21", "bob@example.com"), (windowsChanged.Username, windowsChanged.UserKey, windowsChanged.Email));
        // No user with id 999 exists on this fresh server.
        await Assert.ThrowsAsync<NotFoundException>(() => _userService.ChangeUserEmailAsync(999, "x@example.com", CancellationToken.None));
    }

    [Fact]
    public async Task Mail_error_is_set_on_native_invited_users_only()
    {
        var native = await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "s"), CancellationToken.None);
        var windows = await _userDatabase.SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-21", "DOMAIN\\bob", "Bob"), CancellationToken.None);

        // The mail error can be set only while a native user is still locked by its invite. A
        // Windows user, or the same user once unlocked, makes it throw.
        await _userService.SetMailErrorAsync(native.UserId, "mailbox full", CancellationToken.None);

        Assert.Equal("mailbox full", (await StoredAsync("ann@example.com")).LastMailSendError);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _userService.SetMailErrorAsync(windows.UserId, "x", CancellationToken.None));
        await _userService.UnlockUserAsync(Source("ann@example.com", "Secret1", lockSecret: "s"), CancellationToken.None);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _userService.SetMailErrorAsync(native.UserId, "x", CancellationToken.None));
    }

    [Fact]
    public async Task Sign_in_sources_get_or_create_their_user()
    {
        // A native source that has no stored user is not created and throws UserNotFoundException.
        await Assert.ThrowsAsync<UserNotFoundException>(() => _userService.GetOrCreateUserAsync(Source("ann@example.com"), CancellationToken.None));

        var created = await _userService.GetOrCreateUserAsync(new ExternalUser("k1", "eve", new UserDetails("Eve", "eve@example.com")), CancellationToken.None);
        Assert.False(created.UserExisted);
        Assert.Equal(("eve", "Eve", "eve@example.com", false), (created.ServerUser.Username, created.ServerUser.DisplayName, created.ServerUser.Email, created.ServerUser.Archived));

        // The same key under a new username finds the existing user and renames it.
        var renamed = await _userService.GetOrCreateUserAsync(new ExternalUser("k1", "eve2", new UserDetails("Eve", null)), CancellationToken.None);
        Assert.True(renamed.UserExisted);
        Assert.Equal("eve2", renamed.ServerUser.Username);

        var users = await _userService.GetOrCreateUsersAsync([new ExternalUser("k1", "eve2", null!), new ExternalUser("k2", "max", new UserDetails("Max", null))], CancellationToken.None);
        Assert.Equal(renamed.ServerUser.UserId, users[0].UserId);
        // A new user created in the batch lands over this server's limit and is archived.
        Assert.True(users[1].Archived);

        Assert.Equal(users[1].UserId, (await _userService.GetAsync(new ExternalUser("k2", "max", null!), CancellationToken.None)).UserId);
        // GetAsync never creates a user: an unknown key throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _userService.GetAsync(new ExternalUser("k3", "nobody", null!), CancellationToken.None));
    }

    [Fact]
    public async Task Duplicate_user_names_are_renamed_and_primary_team_is_set()
    {
        var first = await _userDatabase.SaveAsync(ServerUser.CreateNew("ManicTime", "a", "Ann", "Ann"), CancellationToken.None);
        await _userDatabase.SaveAsync(ServerUser.CreateNew("ManicTime", "b", "ann", "Ann"), CancellationToken.None);
        await _userDatabase.SaveAsync(ServerUser.CreateNew("Windows", "c", "ANN", "Ann"), CancellationToken.None);

        await _userService.RenameDuplicateUsernames(CancellationToken.None);

        var names = (await _userDatabase.GetAllUsersAsync(CancellationToken.None)).Select(a => a.Username).ToArray();
        // Names that match regardless of case clash. The first keeps its name, and later ones get
        // "_old", then "_old1".
        Assert.Equal(["Ann", "ann_old", "ANN_old1"], names);

        var withTeam = await _userService.SetPrimaryTeamAsync(first.UserId, 7, CancellationToken.None);
        Assert.Equal(7, withTeam.PrimaryTeamId);
    }

    [Fact]
    public async Task Allowed_operations_agree_for_the_same_user()
    {
        var admin = await _userService.CreateUserAsync(Source("ann@example.com", lockSecret: "s"), CancellationToken.None);
        var archived = await _userService.CreateUserAsync(Source("bob@example.com", lockSecret: "s"), CancellationToken.None);

        // The first user acting on itself may edit and change its password; acting on the second
        // user it may also delete. All three check methods must agree for every operation.
        var all = await _userService.GetAllowedOperationsAsync([admin, archived], admin.UserId);
        var one = await _userService.GetAllowedOperationsAsync(archived, admin.UserId);

        Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ChangePassword], all[admin.UserId].Order());
        Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ChangePassword, ServerUserOperation.Delete], one.Order());
        foreach (var operation in Enum.GetValues<ServerUserOperation>())
        {
            var allowed = one.Contains(operation);
            Assert.Equal(allowed, await _userService.IsOperationAllowedAsync(admin.UserId, archived, operation, CancellationToken.None));
            Assert.Equal(allowed, await _userService.CheckAllowedOperationsAsync(archived, admin.UserId, operation));
        }
    }

    [Fact]
    public async Task Active_directory_refresh_runs_its_own_catch_path_off_Windows()
    {
        var user = await _userDatabase.SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-21", "DOMAIN\\bob", "Bob"), CancellationToken.None);

        // Off Windows the directory lookup fails with a platform-not-supported error. That error
        // is logged to the Logs folder, and the user's unique identifiers stay empty.
        await _userService.UpdateUserDetailsFromActiveDirectoryAsync([user], CancellationToken.None);

        var log = string.Concat(Directory.GetFiles(Path.Combine(_server.Dir, "Logs")).Select(File.ReadAllText));
        Assert.Contains("isn't supported on the current platform", log);
        Assert.Empty((await _userDatabase.GetUsersAsync(CancellationToken.None, user.UserId)).Single().UniqueIdentifiers.Entries);
    }
}
