using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// Screenshots are kept per user in a folder named after the user id, under the screenshots
/// folder of the settings (default: Screenshots in the data folder).
/// </summary>
public class ScreenshotsDiagnosticsService
{
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsDiagnosticsService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    public string GetUserScreenshotsDir(string userId)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        var screenshotsDir = snapshot.GetScreenshotsSettings().Dir ?? Path.Combine(snapshot.DataDir(), "Screenshots");
        return Path.Combine(screenshotsDir, userId);
    }

    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var userDir = GetUserScreenshotsDir(userId);
        return Task.Run(() =>
        {
            if (Directory.Exists(userDir))
                Directory.Delete(userDir, true);
        }, cancellationToken);
    }
}
