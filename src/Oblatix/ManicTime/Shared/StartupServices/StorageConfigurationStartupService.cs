using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Checks at the start that the storage is one this server has, and that it opens.
/// </summary>
public class StorageConfigurationStartupService : IStartupService
{
    private readonly DocumentDatabase _documentDatabase;

    public StorageConfigurationStartupService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    /// <summary>
    /// The storage used when the settings name none; the start sets it. Only SQLite is built in.
    /// </summary>
    public static string? DefaultProviderName { get; set; }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        if (DefaultProviderName != "SQLite")
            return StartupServiceStartResult.Failure($"Unknown storage provider {DefaultProviderName}.");

        await _documentDatabase.GetNextIdAsync("storage_check", cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
