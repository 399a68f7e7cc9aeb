using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Reads straight from the given section object, without copying it.
/// </summary>
internal class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
{
    private readonly GlobalAppSettings _owner;

    public GlobalAppSettingsSnapshot(GlobalAppSettings owner, JObject section)
    {
        _owner = owner;
        Section = section;
    }

    protected JObject Section { get; }

    public string SettingsDir => _owner.SettingsDir;

    public T? Get<T>(string key)
    {
        // Dots in the key lead into nested objects. A missing value or a JSON null gives
        // default(T).
        var token = Section.SelectToken(key);
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
    }
}
