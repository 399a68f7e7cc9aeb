/*
 * Authenticates posts to the UiRequests controller before the rest of the pipeline runs. The
 * route's requestName is resolved to a type, and only when that type carries a UiRequestAttribute
 * with an Access other than None is the default authorization policy's authentication step run, as
 * AuthorizationMiddleware does. The authentication result is discarded, and the next middleware is
 * invoked whatever it was.
 */
using System.Reflection;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Ui;

public class UiRequestAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public UiRequestAuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        var uiRequestName = GetUiRequestName(context.GetRouteData());
        if (uiRequestName != null) await AuthenticateUiRequestAsync(context, uiRequestName);
        await _next.Invoke(context);
    }

    private static string? GetUiRequestName(RouteData routeData)
    {
        // All three route values must match, and requestName must be a string; any other route
        // returns null and is passed on untouched.
        if (routeData.Values["controller"] as string == "UiRequests" &&
            routeData.Values["action"] as string == "Post" &&
            routeData.Values["requestName"] is string requestName) return requestName;
        return null;
    }

    private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
    {
        var requestType = context.RequestServices.GetRequiredService<RequestTypeCache>().GetType(requestName);
        var uiRequestAttribute = requestType?.GetCustomAttribute<UiRequestAttribute>(false);
        // An unknown request name gives a null type, so it is skipped here just like a type
        // without the attribute or with Access None.
        if (uiRequestAttribute == null || uiRequestAttribute.Access == UiRequestAccess.None) return;

        // from AuthorizationMiddleware
        var policyProvider = context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
        var policy = await policyProvider.GetDefaultPolicyAsync();
        var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();
        await policyEvaluator.AuthenticateAsync(policy, context);
    }
}
