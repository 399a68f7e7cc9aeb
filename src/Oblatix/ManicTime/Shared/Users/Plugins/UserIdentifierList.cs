namespace Oblatix.ManicTime.Shared.Users.Plugins;

/// <summary>
/// The identifying entries that sign-in sources added to a user, and the instances the user is
/// known to, PrimaryInstance first among them.
/// </summary>
public sealed record UserIdentifierList
{
    public UserIdentifierListEntry[] Entries { get; init; } = [];

    public string? PrimaryInstance { get; init; }

    public string[] UniqueIdentifiers { get; init; } = [];
}
