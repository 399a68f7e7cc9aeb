using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A JSON object of named entries, kept serialized in the settings.
/// </summary>
public class DynamicSettings
{
    private readonly JObject _values;

    /// <summary>
    /// Null or empty text gives an empty object. Any other text must be a JSON object, or Parse
    /// throws.
    /// </summary>
    public DynamicSettings(string? serialized)
    {
        _values = string.IsNullOrEmpty(serialized) ? new JObject() : JObject.Parse(serialized);
    }

    public T? Get<T>(string name)
    {
        var token = _values[name];
        // A missing entry and a JSON null both give default(T), for example 0 for int.
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
    }

    public DynamicSettings Update(string name, object? value)
    {
        // The object is changed in place. A null value keeps the key, stored as JSON null.
        _values[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        return this;
    }

    public string Serialize()
    {
        return _values.ToString(Formatting.None);
    }
}
