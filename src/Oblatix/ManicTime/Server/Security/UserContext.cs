using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// For anonymous requests, UserContextMiddleware passes a null User and an empty SettingsScopes
/// array.
/// </summary>
public sealed record UserContext(ServerUser User, AuthorizationToken Token, SettingsScope[] SettingsScopes);
