using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// HTTP Basic sign-in of native users. Locked (not yet activated), archived and deleted users,
/// unknown names and wrong passwords are refused.
/// </summary>
public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "Basic";

    private readonly IUserDatabase _userDatabase;
    private readonly PasswordHasher _passwordHasher;

    public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
        UrlEncoder encoder, IUserDatabase userDatabase, PasswordHasher passwordHasher)
        : base(options, logger, encoder)
    {
        _userDatabase = userDatabase;
        _passwordHasher = passwordHasher;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // A missing header, another scheme or an empty parameter gives NoResult, so other handlers
        // may still authenticate the request. Only a Basic header that fails below is a Fail.
        if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header)
            || !SchemeName.Equals(header.Scheme, StringComparison.OrdinalIgnoreCase)
            || header.Parameter == null)
            return AuthenticateResult.NoResult();

        string credentials;
        try
        {
            // Invalid base64 throws FormatException. Bytes that are not valid UTF-8 become
            // replacement characters rather than failing.
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
        }
        catch (FormatException)
        {
            return AuthenticateResult.Fail("Malformed credentials.");
        }

        // The split is at the first colon, so a password may contain colons. For example,
        // "ann:a:b" gives user "ann" and password "a:b".
        var separator = credentials.IndexOf(':');
        if (separator < 0)
            return AuthenticateResult.Fail("Malformed credentials.");

        var username = credentials[..separator];
        var password = credentials[(separator + 1)..];
        // The key is lower-cased, matching how ChangeUserEmailAsync stores native user keys.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", username.ToLowerInvariant()), Context.RequestAborted).ConfigureAwait(false);
        var user = users.SingleOrDefault();
        // Every refusal returns the same message, so the response does not reveal which check
        // failed.
        if (user == null || user.LockSecret != null || user.Archived || user.Deleted || user.Password == null
            || !_passwordHasher.VerifyHashedPassword(user.Password, password))
            return AuthenticateResult.Fail("Invalid user name or password.");

        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()), new Claim(ClaimTypes.Name, user.Username)],
            SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // Sent with the 401 challenge so that clients ask for credentials and encode them as
        // UTF-8.
        Response.Headers.WWWAuthenticate = "Basic realm=\"Server\", charset=\"UTF-8\"";
        return base.HandleChallengeAsync(properties);
    }
}
