using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Where the server keeps its files: the data folder of the settings it was initialized with.
/// </summary>
public static class FileServer
{
    public static string DataDir { get; private set; } = Path.GetFullPath("Data");

    public static void Initialize(GlobalAppSettings appSettings)
    {
        DataDir = appSettings.GetSnapshot().DataDir();
    }
}
