namespace Oblatix.ManicTime.Shared.Users.Plugins;

public static class UserIdentifierExtensions
{
    /// <summary>
    /// The user's type and key, its Windows account and the entries that sources added.
    /// </summary>
    public static IEnumerable<IUserIdentifierListEntry> GetIdentifyingEntries(this ServerUser user)
    {
        yield return IUserIdentifier.Create(IUserIdentifier.UserTypeIdentifier, user.UserType);
        yield return IUserIdentifier.Create(IUserIdentifier.UserKeyIdentifier, user.UserKey);
        if (user.WindowsIdentity != null)
            yield return IUserIdentifier.WindowsIdentity(user.WindowsIdentity);
        foreach (var entry in user.UniqueIdentifiers.Entries)
            yield return entry;
    }

    /// <summary>
    /// The same identifier with the same value; source, dates and order do not count.
    /// </summary>
    public static bool IsSameIdentifier(this IUserIdentifierListEntry entry, IUserIdentifierListEntry other)
    {
        return entry.UniqueIdentifier == other.UniqueIdentifier && string.Equals(entry.Value, other.Value, StringComparison.OrdinalIgnoreCase);
    }
}
