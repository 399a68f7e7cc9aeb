using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Holds the user context of the running request or job; it flows with the async calls made
/// inside a scope.
/// </summary>
public class UserContextAccessor : IUserAccessor, IAuthorizationTokenAccessor, IUserContextScopeFactory
{
    private readonly AsyncLocal<UserContext?> _current = new();

    public ServerUser User => _current.Value?.User;

    public AuthorizationToken Token => _current.Value?.Token ?? AuthorizationToken.NotSet;

    public IDisposable Create(UserContext userContext)
    {
        var previous = _current.Value;
        _current.Value = userContext;
        return new Scope(() => _current.Value = previous);
    }

    private sealed class Scope(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
