namespace Oblatix.ManicTime.Shared.Multitenancy;

public interface IMultitenancySettings
{
    bool Enabled { get; }

    /// <summary>
    /// Whether user names that differ only in case are different users.
    /// </summary>
    bool AllowMultipleUsernameCasing { get; }
}
