namespace Oblatix.ManicTime.Shared.AppSettings;

public static class GlobalAppSettingsExtensions
{
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A relative path is resolved against the settings directory: with the settings in /srv/mt
        // and no dataDir, this gives /srv/mt/Data.
        return Path.GetFullPath(snapshot.Get<string>("dataDir") ?? "Data", snapshot.SettingsDir);
    }

    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        return Path.GetFullPath(snapshot.Get<string>("logsDir") ?? "Logs", snapshot.SettingsDir);
    }

    public static string Url(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<string>("url") ?? "http://127.0.0.1:8080";
    }

    public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<DateTime?>("minActivityDate");
    }

    /// <summary>
    /// Native users unless the settings name "Windows" or "OpenIdConnect".
    /// </summary>
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot)
    {
        // Callers compare this value with ordinal, case-sensitive equality.
        return snapshot.Get<string>("authenticationType") ?? "ManicTime";
    }

    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot)
    {
        // The key is a JSON path, so this reads "enabled" inside the "multitenancy" object, not a
        // key with a dot in it.
        return snapshot.Get<bool?>("multitenancy.enabled") ?? false;
    }
}
