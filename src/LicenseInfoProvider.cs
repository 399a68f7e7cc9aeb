using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Licensing;

/// <summary>
/// Reads the licence that LicenseUpdateService stored in the global client settings. A key that
/// does not verify leaves the server in trial.
/// </summary>
internal class LicenseInfoProvider
{
    /// <summary>
    /// The user count of the trial; user creation archives new users beyond it.
    /// </summary>
    public const int TrialUserCount = 1;

    private readonly GlobalAppSettings _globalAppSettings;
    private readonly LicenseDataProvider _licenseDataProvider;

    public LicenseInfoProvider(GlobalAppSettings globalAppSettings, LicenseDataProvider licenseDataProvider)
    {
        _globalAppSettings = globalAppSettings;
        _licenseDataProvider = licenseDataProvider;
    }

    /// <summary>
    /// Never returns null as written. With no verified key it reports a trial of TrialUserCount
    /// users, not disabled, with LicenseKey.Empty.
    /// </summary>
    public ApiKeyLookupResult? GetLicenseInfo()
    {
        var (licenseKey, licenseData) = ReadStoredLicense();
        if (licenseData == null)
        {
            return new ApiKeyLookupResult(
                new ApiKeyLookupResult.UpgradeAgreement(OneTimeLicenseStorageType.Trial, null, null),
                new LicenseData(null, null, TrialUserCount, true),
                new ApiKeyLookupResult.LicenseStatus(false),
                LicenseKey.Empty);
        }

        return new ApiKeyLookupResult(
            new ApiKeyLookupResult.UpgradeAgreement(OneTimeLicenseStorageType.Licensed, licenseKey.Product, licenseKey.Edition),
            licenseData,
            new ApiKeyLookupResult.LicenseStatus(!licenseData.IsActive),
            licenseKey);
    }

    /// <summary>
    /// Returns null when no key verifies or when the verified data has no MaxUsers. Callers then
    /// use their own default limit.
    /// </summary>
    public LicenceReadResult? TryReadLicence()
    {
        var (licenseKey, licenseData) = ReadStoredLicense();
        return licenseData?.MaxUsers == null
            ? null
            : new LicenceReadResult(new ProductLicense(licenseKey.FormatKey(), licenseData.MaxUsers.Value, licenseKey.Product));
    }

    private (LicenseKey Key, LicenseData? Data) ReadStoredLicense()
    {
        var global = _globalAppSettings.GetSnapshot().GetClientSettings().Global;
        var licensing = new DynamicSettings(global).Get<ClientSettingsLicensingDto>(nameof(ClientSettingsLicensingDto.License));
        // A missing licensing section passes null to Parse.
        var licenseKey = LicenseKey.Parse(licensing?.License);
        // A key of kind None is never checked. CheckLicense can still return null for a key it
        // does not accept.
        var licenseData = licenseKey.Kind == LicenseKeyKind.None
            ? null
            : _licenseDataProvider.CheckLicense(licenseKey.Product, licenseKey.Edition);
        return (licenseKey, licenseData);
    }
}
