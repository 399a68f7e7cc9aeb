// The licence key check. Keys are verified against the maker's verification data, and that data
// is not part of this source. So no product is known and every key is invalid: GetFeatures
// returns null and CheckLicense returns null, whatever they are given. Without a valid key the
// server runs as a trial.
internal class LicenseDataProvider
{
    public string[]? GetFeatures(string? product, string? edition)
    {
        return null;
    }

    public LicenseData? CheckLicense(string? licenseName, string? licenseKey)
    {
        return null;
    }
}
