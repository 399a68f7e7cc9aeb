namespace Oblatix.ManicTime.Shared.Users.Plugins;

public sealed record UniqueIdentifier(string Key, string Name)
{
    /// <summary>
    /// Gives "user.key" for UserKeyIdentifier; record equality compares Key and Name.
    /// </summary>
    public override string ToString() => Key + "." + Name;
}
