/*
 * Converts between legacy text data and key/value pairs. Legacy text data is an XML fragment whose
 * child elements hold entity fields. Reading strips a leading byte-order mark, parses the XML and
 * yields each non-empty child as a camel-cased name with its string value. RelatedActivityId
 * becomes an int when it parses. Writing goes through GetTextData, which merges the dynamic extra
 * fields with an optional related activity ID and notes, Pascal-cases the names and wraps them in
 * a root element built from a schema prefix and the entity type name. Only schemas in the prefix
 * table produce text data.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string? textData)
    {
        // A leading U+FEFF byte-order mark character is removed before the text is handed to
        // XDocument.Parse.
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
        {
            textData = textData[1..];
        }

        var textDataRoot = string.IsNullOrEmpty(textData)
            ? null
            : XDocument.Parse(textData).Root;
        // Null or empty text yields no pairs instead of failing to parse.
        if (textDataRoot == null)
        {
            yield break;
        }

        foreach (var element in textDataRoot.Elements())
        {
            // Empty elements such as <Notes /> and the IsOvernightActivity element are skipped, so
            // they produce no pair.
            if (element.IsEmpty || element.Name.LocalName == "IsOvernightActivity")
            {
                continue;
            }

            // For example, "42" in RelatedActivityId yields the int 42. A value that does not
            // parse, like every other element, keeps its raw string.
            object? valueObject =
                element.Name.LocalName == "RelatedActivityId" && int.TryParse(element.Value, out var relatedActivityId)
                    ? relatedActivityId
                    : element.Value;

            yield return new KeyValuePair<string, object>(element.Name.LocalName.ToCamelCase(), valueObject);
        }
    }

    public static string? GetTextDataFromActivity(
        string schemaName,
        string entityTypeName,
        int? relatedActivityId,
        string? activityNotes,
        ExpandoObject? other)
    {
        return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
    }

    public static string? GetTextDataFromGroup(
        string schemaName,
        string entityTypeName,
        ExpandoObject? other)
    {
        return GetTextData(schemaName, entityTypeName, null, null, other);
    }

    private static string? GetTextData(
        string schemaName,
        string entityTypeName,
        int? relatedActivityId,
        string? activityNotes,
        ExpandoObject? other)
    {
        // With no extra fields and neither ID nor notes, there is nothing to write, so the result
        // is null.
        if (other == null || !other.Any())
        {
            if (relatedActivityId == null && activityNotes == null)
            {
                return null;
            }
        }

        // An unknown schema returns null here instead of reaching the throw in
        // GetTextDataRootName.
        if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
        {
            return null;
        }

        // A null ExpandoObject becomes an empty sequence so the appends below still work.
        var newOther = other as IEnumerable<KeyValuePair<string, object?>> ?? [];

        if (relatedActivityId != null)
        {
            newOther = newOther.Append(new KeyValuePair<string, object?>("RelatedActivityId", relatedActivityId.Value));
        }

        if (activityNotes != null)
        {
            newOther = newOther.Append(new KeyValuePair<string, object?>("Notes", activityNotes));
        }

        // Names are Pascal-cased here, mirroring the camel-casing done on read.
        var fields = newOther
            .Select(a => new XElement(a.Key.ToPascalCase(), a.Value))
            .ToArray();

        if (!fields.Any())
        {
            return null;
        }

        var rootName = GetTextDataRootName(schemaName, entityTypeName);
        // The output is one unindented line. For example, prefix "Tag" and entity type "Group"
        // give the root TagGroupTextData.
        return new XElement(rootName, fields).ToString(SaveOptions.DisableFormatting);
    }

    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
        if (prefix == null)
        {
            throw new InvalidOperationException($"Unknown text data schema name: {schemaName}");
        }

        return $"{prefix}{entityTypeName}TextData";
    }

    /// <summary>
    /// Maps change-log schema type names to root-element prefixes. A schema missing here gets no
    /// text data.
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new()
    {
        { ChangeLogSchemas.Application.Type.Name, "Application" },
        { ChangeLogSchemas.Document.Type.Name, "Document" },
        { ChangeLogSchemas.ComputerUsage.Type.Name, "ComputerUsage" },
        { ChangeLogSchemas.Tag.Type.Name, "Tag" },
    };
}
