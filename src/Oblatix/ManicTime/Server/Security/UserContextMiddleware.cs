using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Runs each signed-in request in the user's context, with a token of its server roles'
/// operations, and answers 403 when an operation is not allowed.
/// </summary>
public class UserContextMiddleware
{
    private readonly RequestDelegate _next;

    public UserContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context, IUserContextScopeFactory userContextScopeFactory,
        IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase)
    {
        // The NameIdentifier claim holds the user id, and int.Parse throws if it is not a number.
        var userId = context.User.FindFirstValue(ClaimTypes.NameIdentifier);
        var user = userId == null
            ? null
            : (await userDatabase.GetUsersAsync(context.RequestAborted, int.Parse(userId)).ConfigureAwait(false)).SingleOrDefault();
        // Anonymous or unknown users get NotSet, which authorizes no operation.
        var token = user == null
            ? AuthorizationToken.NotSet
            : new AuthorizationToken(await serverRoleDatabase.GetOperationsAsync(user.Username, context.RequestAborted).ConfigureAwait(false));

        try
        {
            using (userContextScopeFactory.Create(new UserContext(user, token, user == null ? [] : [new SettingsScope("User", user.UserId.ToString())])))
            {
                await _next(context).ConfigureAwait(false);
            }
        }
        catch (AuthorizationException) when (!context.Response.HasStarted)
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
        }
    }
}
