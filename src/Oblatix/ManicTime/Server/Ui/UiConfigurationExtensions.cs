/*
 * Adds the UI request authentication middleware; route values are only set after routing runs, so
 * place it after UseRouting.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Ui;

public static class UiConfigurationExtensions
{
    public static IApplicationBuilder UseUi(this IApplicationBuilder app)
    {
        return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
    }
}
