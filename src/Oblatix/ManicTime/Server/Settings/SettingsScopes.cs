using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Settings;

public static class SettingsScopes
{
    /// <summary>
    /// This is the same single "User" scope that UserContextMiddleware builds for a signed-in user.
    /// </summary>
    public static SettingsScope[] User(int userId)
    {
        return [new SettingsScope("User", userId.ToString())];
    }
}
