namespace Oblatix.ManicTime.Shared.Users.Plugins;

public sealed record UserIdentifierListEntry : IUserIdentifierListEntry
{
    public UniqueIdentifier UniqueIdentifier { get; init; }

    public string Value { get; init; }

    public string? Source { get; init; }

    public DateTimeOffset? CreatedAt { get; init; }

    public DateTimeOffset? UpdatedAt { get; init; }

    public int? SortOrder { get; init; }

    public IReadOnlyDictionary<string, string>? Properties { get; init; }

    public static UserIdentifierListEntry From(IUserIdentifierListEntry entry)
    {
        // An entry that is already this type comes back as the same instance, not a copy.
        return entry as UserIdentifierListEntry ?? new UserIdentifierListEntry
        {
            UniqueIdentifier = entry.UniqueIdentifier,
            Value = entry.Value,
            Source = entry.Source,
            CreatedAt = entry.CreatedAt,
            UpdatedAt = entry.UpdatedAt,
            SortOrder = entry.SortOrder,
            Properties = entry.Properties
        };
    }
}
