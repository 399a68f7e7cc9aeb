/// <summary>
/// Describes the licence as GetLicenseInfo reports it. When no stored key verifies, it carries
/// trial values.
/// </summary>
internal sealed record ApiKeyLookupResult(
    ApiKeyLookupResult.UpgradeAgreement DefaultSoftwareUpgradeAgreement,
    LicenseData SignedVersionAgreement,
    ApiKeyLookupResult.LicenseStatus Status,
    LicenseKey ApiKey)
{
    internal sealed record UpgradeAgreement(OneTimeLicenseStorageType Kind, string? Product, string? Edition);

    internal sealed record LicenseStatus(bool IsDisabled);
}
