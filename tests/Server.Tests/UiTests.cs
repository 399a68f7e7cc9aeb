using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Ui;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Users;
using Server.Shell;

namespace Server.Tests;

/// <summary>
/// Marker request type: only request names that resolve to a type with [UiRequest] are expected to
/// be signed in.
/// </summary>
[UiRequest]
public class SignedInTestRequest
{
}

public class UiTests
{
    /// <summary>
    /// Builds a container of its own from Startup's registrations plus the server's request type
    /// cache, user database and password hasher. The middleware must call the next delegate whether
    /// or not it signs the request in.
    /// </summary>
    private static async Task<HttpContext> InvokeUiMiddlewareAsync(TestServer server, string requestName)
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton(server.Get<RequestTypeCache>())
            .AddSingleton(server.Get<IUserDatabase>())
            .AddSingleton(server.Get<PasswordHasher>());
        new Startup().ConfigureServices(services);
        var context = new DefaultHttpContext { RequestServices = services.BuildServiceProvider() };
        // These credentials must match the user the calling test creates.
        context.Request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin@example.com:Secret1"))).ToString();
        var routeData = new RouteData();
        routeData.Values["controller"] = "UiRequests";
        routeData.Values["action"] = "Post";
        routeData.Values["requestName"] = requestName;
        context.Features.Set<IRoutingFeature>(new RoutingFeature { RouteData = routeData });

        var passedOn = false;
        await new UiRequestAuthenticationMiddleware(_ => { passedOn = true; return Task.CompletedTask; }).Invoke(context);

        Assert.True(passedOn);
        return context;
    }

    [Fact]
    public async Task Ui_requests_are_signed_in_only_when_their_type_asks_for_it()
    {
        using var server = new TestServer(start: false);
        await server.CreateUserAsync("admin@example.com", "Secret1", administrator: true);

        var known = await InvokeUiMiddlewareAsync(server, nameof(SignedInTestRequest));
        var unknown = await InvokeUiMiddlewareAsync(server, "NoSuchRequest");

        Assert.Equal("admin@example.com", known.User.Identity?.Name);
        Assert.False(unknown.User.Identity?.IsAuthenticated);
    }

    [Fact]
    public async Task Items_are_written_as_compact_json_lines_each_flushed()
    {
        // Counts FlushAsync calls, so the test can check one flush per item.
        using var stream = new FlushCountingStream();

        await new[] { new { Name = "a", Count = 1 }, new { Name = "b", Count = 2 } }.ToAsyncEnumerable().WriteToNdJsonStreamAsync(stream);

        // Property names are written in camel case, with no spaces and a newline after each item;
        // two items give two flushes.
        Assert.Equal("{\"name\":\"a\",\"count\":1}\n{\"name\":\"b\",\"count\":2}\n", Encoding.UTF8.GetString(stream.ToArray()));
        Assert.Equal(2, stream.Flushes);
    }

    [Fact]
    public void Json_console_prints_the_started_and_stopped_lines_as_objects()
    {
        var console = new StringWriter();
        // Console.Out and ConsoleWriter.Output are process-wide, so both are restored in finally;
        // the assembly turns off parallel tests for this reason.
        var previousOut = Console.Out;
        var previousOutput = ConsoleWriter.Output;
        Console.SetOut(console);
        ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
        try
        {
            // Starting and disposing a server is expected to write the "started." and "stopped."
            // lines.
            new TestServer().Dispose();
            // This entry is expected not to show up among the JSON lines read from Console.Out.
            ConsoleWriter.Output.Write(ConsoleWriterEntryType.Error, "left out", ConsoleLineEnding.Flush);
            // Continue pieces are joined and written as one object on Flush: "in " + "parts" gives
            // "in parts".
            ConsoleWriter.Output.Write(ConsoleWriterEntryType.Warning, "in ", ConsoleLineEnding.Continue);
            ConsoleWriter.Output.Write(ConsoleWriterEntryType.Warning, "parts", ConsoleLineEnding.Flush);
        }
        finally
        {
            Console.SetOut(previousOut);
            ConsoleWriter.Output = previousOutput;
        }

        var lines = console.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Where(a => a.StartsWith('{')).Select(JObject.Parse).ToArray();
        Assert.Equal(["Info", "Info", "Warning"], lines.Select(a => (string?)a["type"]));
        Assert.EndsWith("started.", (string?)lines[0]["message"]);
        Assert.EndsWith("stopped.", (string?)lines[1]["message"]);
        Assert.Equal("in parts", (string?)lines[2]["message"]);
        Assert.True(Oblatix.ManicTime.Server.ServerStartupArguments.Parse(["--json-console"]).JsonConsole);
    }

    private sealed class FlushCountingStream : MemoryStream
    {
        public int Flushes { get; private set; }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            Flushes++;
            return base.FlushAsync(cancellationToken);
        }
    }
}
