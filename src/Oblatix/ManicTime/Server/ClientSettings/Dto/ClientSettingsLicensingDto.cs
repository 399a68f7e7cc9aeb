namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
    /// <summary>
    /// This is the stored key text. LicenseInfoProvider passes it unchanged to LicenseKey.Parse,
    /// null included.
    /// </summary>
    public string? License { get; set; }
}
