using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Server.Tests;

public class WebCatApiKeyTests
{
    [Fact]
    public async Task Cloud_key_comes_from_the_settings_and_is_read_again_after_a_commit()
    {
        using var server = new TestServer(start: false, settings: new { multitenancy = new { enabled = true }, automaticCategoryAssignment = new { apiKey = "one" } });
        var provider = server.Get<IWebCatApiKeyProvider>();

        Assert.IsType<CloudWebCatApiKeyProvider>(provider);
        Assert.Equal("one", await provider.GetApiKeyAsync());
        File.WriteAllText(server.SettingsPath, File.ReadAllText(server.SettingsPath).Replace("\"one\"", "\"two\""));
        // Editing the file alone does not change the key: the provider keeps its value until a
        // settings commit.
        Assert.Equal("one", await provider.GetApiKeyAsync());

        // A commit with no changes still makes the provider read the file again.
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
            await updater.CommitAsync(CancellationToken.None);
        Assert.Equal("two", await provider.GetApiKeyAsync());
        Assert.Equal("two", await provider.GetApiKeyAsync());
        File.WriteAllText(server.SettingsPath, File.ReadAllText(server.SettingsPath).Replace("\"two\"", "null"));
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
            await updater.CommitAsync(CancellationToken.None);
        Assert.Null(await provider.GetApiKeyAsync());

        var log = string.Concat(Directory.GetFiles(Path.Combine(server.Dir, "Logs")).Select(File.ReadAllText));
        // Exactly two "set" entries, one each for "one" and "two", so repeated reads of the same
        // key log nothing more.
        Assert.Equal(2, log.Split("WebCat API key has been set").Length - 1);
        Assert.Contains("WebCat API key is not set", log);
    }

    [Fact]
    public async Task On_premises_key_is_the_signed_day_of_the_oldest_mapping_computed_once()
    {
        using var server = new TestServer(start: false);
        var documentDatabase = server.Get<DocumentDatabase>();
        var empty = server.Get<IWebCatApiKeyProvider>();

        Assert.IsType<HashingWebCatApiKeyProvider>(empty);
        Assert.Null(await empty.GetApiKeyAsync());
        await documentDatabase.SaveAsync("webcat_word_mapping", "1", new { word = "a" }, CancellationToken.None);
        // The null from the empty database is kept even after a mapping exists.
        Assert.Null(await empty.GetApiKeyAsync());

        // A new provider over the same database computes the token from the mapping now stored.
        var token = await new DocumentVersionProvider(documentDatabase).GetVersionAsync();
        var oldest = (await documentDatabase.GetMetadataAsync("webcat_word_mapping", DocumentQuery.All, CancellationToken.None).ToArrayAsync()).Single();
        // DayNumber's four bytes, in machine byte order, are both the encoded payload and the HMAC
        // input.
        var day = BitConverter.GetBytes(DateOnly.FromDateTime(oldest.UpdatedUtcTime).DayNumber);
        var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes("HWvKma7brFyWRldkwmSt"), day);
        Assert.Equal(Convert.ToBase64String(day) + "." + Convert.ToBase64String(signature), token);
    }
}
