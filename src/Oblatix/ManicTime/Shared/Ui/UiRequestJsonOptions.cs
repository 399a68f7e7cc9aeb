using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Oblatix.ManicTime.Shared.Ui;

/// <summary>
/// JSON of UI answers: camel case, enums as strings, nulls kept.
/// </summary>
public static class UiRequestJsonOptions
{
    public static readonly JsonSerializerOptions Default = Create(true);

    public static readonly JsonSerializerOptions DefaultNotIndented = Create(false);

    private static JsonSerializerOptions Create(bool writeIndented)
    {
        // Web defaults give camel-case names and case-insensitive reading. Both instances are
        // shared, and System.Text.Json makes options read-only after first use, so later changes
        // throw.
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = writeIndented,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };
    }
}
