using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public static class ClientSettingsExtensions
{
    private const string ClientSettingsKey = "clientSettings";

    public static ClientSettingsDto GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing clientSettings entry yields a new ClientSettingsDto, never null. The cast
        // selects the constructor that takes a string.
        return snapshot.Get<ClientSettingsDto>(ClientSettingsKey) ?? new ClientSettingsDto((string?)null);
    }

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettingsDto clientSettings)
    {
        // This writes under the same key that GetClientSettings reads.
        updater.Set(ClientSettingsKey, clientSettings);
    }
}
