namespace Oblatix.ManicTime.Shared.Users.Plugins;

/// <summary>
/// One identifying value of a user, for example its user key or its Windows account.
/// </summary>
public interface IUserIdentifierListEntry
{
    UniqueIdentifier UniqueIdentifier { get; }

    string Value { get; }

    string? Source { get; }

    DateTimeOffset? CreatedAt { get; }

    DateTimeOffset? UpdatedAt { get; }

    int? SortOrder { get; }

    IReadOnlyDictionary<string, string>? Properties { get; }

}
