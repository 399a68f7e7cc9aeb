namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// This enum declares no members, so every value is an unnamed number, 0 by default.
/// </summary>
public enum ClientSettingsScreenshotsImageFormat
{
}
