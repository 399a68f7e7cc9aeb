using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Ui;

namespace Server.Shell;

/// <summary>
/// The server's HTTP pipeline: controllers answering through the UI JSON formatter, HTTP Basic
/// sign-in, and each request in its user's context.
/// </summary>
public class Startup
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Newtonsoft serves SetupController's JsonResult; every other answer keeps the UI formatter,
        // which is put first after Newtonsoft has set up its own.
        services.AddControllers().AddNewtonsoftJson();
        services.Configure<MvcOptions>(options => options.OutputFormatters.Insert(0, UiRequestJsonOutputFormatter.Default));
        services.AddAuthentication(BasicAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthenticationHandler.SchemeName, null);
        // The default policy names the scheme, so the UI middleware can sign UI requests in before
        // the authentication middleware runs.
        services.AddAuthorization(options => options.DefaultPolicy =
            new AuthorizationPolicyBuilder(BasicAuthenticationHandler.SchemeName).RequireAuthenticatedUser().Build());
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseRouting();
        app.UseUi();
        app.UseAuthentication();
        app.UseMiddleware<UserContextMiddleware>();
        app.UseAuthorization();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
