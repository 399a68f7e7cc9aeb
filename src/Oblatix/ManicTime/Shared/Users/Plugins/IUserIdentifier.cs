namespace Oblatix.ManicTime.Shared.Users.Plugins;

public interface IUserIdentifier
{
    static readonly UniqueIdentifier UserTypeIdentifier = new("user", "type");
    static readonly UniqueIdentifier UserKeyIdentifier = new("user", "key");
    static readonly UniqueIdentifier WindowsIdentityIdentifier = new("windows", "identity");

    static IUserIdentifierListEntry Create(UniqueIdentifier uniqueIdentifier, string value)
    {
        // Only the identifier and value are set; the other entry fields stay null.
        return new UserIdentifierListEntry { UniqueIdentifier = uniqueIdentifier, Value = value };
    }

    static IUserIdentifierListEntry WindowsIdentity(string accountName)
    {
        return Create(WindowsIdentityIdentifier, accountName);
    }
}
