using System.Net;

namespace Server.Tests;

public class StartTests
{
    [Fact]
    public async Task Server_starts_on_its_url_answers_and_stops()
    {
        using var server = new TestServer();

        // Bound to loopback on a varying port, so only the prefix is checked.
        Assert.StartsWith("http://127.0.0.1:", server.Url);
        var response = await server.Client().GetAsync("ui-api/license");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
