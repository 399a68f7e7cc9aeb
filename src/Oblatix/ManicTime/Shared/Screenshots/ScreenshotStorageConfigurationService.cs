namespace Oblatix.ManicTime.Shared.Screenshots;

public static class ScreenshotStorageConfigurationService
{
    /// <summary>
    /// Where screenshots are stored when the settings name no provider; the start sets it.
    /// </summary>
    public static string? DefaultProviderName { get; set; }
}
