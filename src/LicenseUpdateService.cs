/*
 * Installs a license key. A standard key is first checked against known feature data, then the
 * formatted key is written to the deployment file and stored in the global client settings through
 * a settings updater. The updater is committed last, after the new settings have been set on it.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

internal class LicenseUpdateService
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly LicenseDataProvider _licenseDataProvider;

    public LicenseUpdateService(
        GlobalAppSettings globalAppSettings,
        LicenseDataProvider licenseDataProvider)
    {
        _globalAppSettings = globalAppSettings;
        _licenseDataProvider = licenseDataProvider;
    }

    public async Task UpdateLicenseAsync(LicenseKey licenseKey, CancellationToken ct = default)
    {
        if (licenseKey.Kind == LicenseKeyKind.Standard)
        {
            var features = _licenseDataProvider.GetFeatures(licenseKey.Product, licenseKey.Edition);
            // A null feature set for the key's product and edition rejects a standard key before
            // anything is written.
            if (features == null)
            {
                throw new InvalidOperationException(StringLookup.GetString(36166));
            }
        }

        var licensing = new ClientSettingsLicensingDto()
        {
            License = licenseKey.FormatKey()
        };

        // The deployment file is written before the settings update starts, so a failure in the
        // later steps leaves the file already changed.
        DeploymentFileHelper.WriteLicense(licensing);

        using var globalAppSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(ct).ConfigureAwait(false);

        var clientSettings = globalAppSettings.GetClientSettings();
        // The record with-copy replaces only Global and keeps the other client settings. The
        // licensing DTO is stored under the name of its License property.
        globalAppSettings.SetClientSettings(clientSettings with
        {
            Global = new DynamicSettings(clientSettings.Global)
                .Update(nameof(ClientSettingsLicensingDto.License), licensing)
                .Serialize()
        });

        await globalAppSettings.CommitAsync(ct).ConfigureAwait(false);
    }
}
