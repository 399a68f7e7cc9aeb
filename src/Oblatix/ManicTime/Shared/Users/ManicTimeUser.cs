using System.Net.Mail;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A native user: its user name is an e-mail address, its key the user name in lower case.
/// </summary>
public class ManicTimeUser : IUserSource
{
    public ManicTimeUser(
        string username,
        string? displayName,
        string? password,
        string? token,
        string? cookieSecret,
        string? lockSecret,
        string? passwordResetSecret)
    {
        Username = username;
        // A null display name falls back to the user name.
        DisplayName = displayName ?? username;
        Password = password;
        Token = token;
        CookieSecret = cookieSecret;
        LockSecret = lockSecret;
        PasswordResetSecret = passwordResetSecret;
    }

    public string UserType => "ManicTime";

    /// <summary>
    /// Lower-cased with the invariant culture, so keys do not depend on the server's culture.
    /// </summary>
    public string UserKey => Username?.ToLowerInvariant();

    public string Username { get; }

    public string DisplayName { get; }

    public string? Password { get; }

    public string? Token { get; }

    public string? CookieSecret { get; }

    public string? LockSecret { get; }

    public string? PasswordResetSecret { get; }

    public bool ValidateEmail()
    {
        return MailAddress.TryCreate(Username, out var address) && address.Address == Username;
    }

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Answers at once from its own fields, without any lookup.
        return Task.FromResult<UserDetails?>(new UserDetails(DisplayName, Username));
    }
}
