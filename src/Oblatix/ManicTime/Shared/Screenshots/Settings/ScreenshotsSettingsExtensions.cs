using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

public static class ScreenshotsSettingsExtensions
{
    private const string ScreenshotsKey = "screenshots";

    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing key gives settings with screenshots off.
        return snapshot.Get<ScreenshotsSettings>(ScreenshotsKey) ?? new ScreenshotsSettings(false, null, null, null, false);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings screenshotsSettings)
    {
        updater.Set(ScreenshotsKey, screenshotsSettings);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
    {
        // Reads the current settings through the updater and changes only Enabled, so the other
        // fields are kept.
        updater.SetScreenshotsSettings(updater.GetScreenshotsSettings() with { Enabled = enabled });
    }
}
