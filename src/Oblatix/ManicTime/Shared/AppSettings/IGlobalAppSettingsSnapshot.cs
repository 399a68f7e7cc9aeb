namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
    /// <summary>
    /// The folder of the settings file; relative paths in the settings are taken from there.
    /// </summary>
    string SettingsDir { get; }

    /// <summary>
    /// Reads a value by its dotted path, for example "automaticCategoryAssignment.apiKey";
    /// default when the file says nothing.
    /// </summary>
    T? Get<T>(string key);
}
