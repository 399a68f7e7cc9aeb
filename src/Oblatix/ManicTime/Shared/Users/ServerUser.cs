using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user as the server stores it. Secrets are kept encrypted, the password as a hash. A user with
/// a lock secret has been invited but not activated yet.
/// </summary>
public sealed record ServerUser
{
    public int UserId { get; init; }

    public string UserType { get; init; }

    public string UserKey { get; init; }

    public string Username { get; init; }

    public string DisplayName { get; init; }

    public string? FirstName { get; init; }

    public string? LastName { get; init; }

    public string? Email { get; init; }

    public string? Sid { get; init; }

    public string? ActiveDirectoryName { get; init; }

    public string? ActiveDirectoryMachineName { get; init; }

    public string? Password { get; init; }

    public string? Token { get; init; }

    public string? CookieSecret { get; init; }

    public string? LockSecret { get; init; }

    public string? PasswordResetSecret { get; init; }

    public DateTime? PasswordResetDate { get; init; }

    public string? LastMailSendError { get; init; }

    public int Type { get; init; }

    public Guid IasId { get; init; }

    public int? PrimaryTeamId { get; init; }

    public bool Archived { get; init; }

    public bool Deleted { get; init; }

    /// <summary>
    /// Settable, and `with` copies only the reference, so every copy made by the methods below
    /// shares this list.
    /// </summary>
    public UserIdentifierList UniqueIdentifiers { get; set; } = new();

    public string? WindowsIdentity { get; set; }

    public static ServerUser CreateNew(
        string userType,
        string userKey,
        string username,
        string displayName,
        string? email = null,
        string? password = null,
        string? token = null,
        string? cookieSecret = null,
        string? lockSecret = null,
        int? type = null,
        int? primaryTeamId = null)
    {
        // Every method here returns a new copy; the original record is unchanged.
        return new ServerUser
        {
            UserType = userType,
            UserKey = userKey,
            Username = username,
            DisplayName = displayName,
            Email = email,
            Password = password,
            Token = token,
            CookieSecret = cookieSecret,
            LockSecret = lockSecret,
            Type = type ?? userType switch
            {
                "ManicTime" => (int)Users.UserType.Manictime,
                "Windows" => (int)Users.UserType.Windows,
                _ => 0
            },
            IasId = Guid.NewGuid(),
            PrimaryTeamId = primaryTeamId
        };
    }

    public ServerUser Update(string username, string displayName, string userKey)
    {
        // Email is kept; the other overload replaces it.
        return this with { Username = username, DisplayName = displayName, UserKey = userKey };
    }

    public ServerUser Update(string username, string displayName, string userKey, string? email)
    {
        return Update(username, displayName, userKey) with { Email = email };
    }

    public ServerUser Unlock(string password, string token, string cookieSecret)
    {
        // Clearing LockSecret marks the invited user as activated.
        return this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };
    }

    public ServerUser Lock(string lockSecret)
    {
        // The password is kept; token and cookie secret are dropped.
        return this with { LockSecret = lockSecret, Token = null, CookieSecret = null };
    }

    public ServerUser ResetPassword(string password, string token, string cookieSecret)
    {
        return ResetPasswordHard(password, token, cookieSecret);
    }

    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret)
    {
        // Clears the reset secret and date first, so the used reset cannot be repeated.
        return RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };
    }

    public ServerUser RemoveResetPassword()
    {
        return this with { PasswordResetSecret = null, PasswordResetDate = null };
    }

    public ServerUser Archive()
    {
        // Credentials are kept; Deactivate also drops them.
        return this with { Archived = true };
    }

    /// <summary>
    /// Archives the user and drops its sign-in token and cookie secret.
    /// </summary>
    public ServerUser Deactivate()
    {
        return Archive() with { Token = null, CookieSecret = null };
    }

    public ServerUser Delete()
    {
        // Only sets the flag; nothing else is cleared.
        return this with { Deleted = true };
    }

    public ServerUser SetMailError(string mailError)
    {
        return this with { LastMailSendError = mailError };
    }

    public ServerUser SetPrimaryTeamId(int? primaryTeamId)
    {
        return this with { PrimaryTeamId = primaryTeamId };
    }
}
