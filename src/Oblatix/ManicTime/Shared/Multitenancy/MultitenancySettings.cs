using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Multitenancy;

/// <summary>
/// Read from the "multitenancy" section of the settings.
/// </summary>
public class MultitenancySettings : IMultitenancySettings
{
    private readonly GlobalAppSettings _globalAppSettings;

    public MultitenancySettings(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Read from a fresh snapshot on each access, so setting changes apply without a restart.
    /// </summary>
    public bool Enabled => _globalAppSettings.GetSnapshot().MultitenancyEnabled();

    public bool AllowMultipleUsernameCasing =>
        _globalAppSettings.GetSnapshot().Get<bool?>("multitenancy.allowMultipleUsernameCasing") ?? false;
}
