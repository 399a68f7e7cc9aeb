using System.Runtime.Versioning;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace Oblatix.ManicTime.Server.Host.WindowsService;

public static class WindowsServiceHelper
{
    /// <summary>
    /// The name of the Windows service; the setting windowsService.name can change it.
    /// </summary>
    public static string ServiceName { get; private set; } = "TimeTrackingServer";

    [SupportedOSPlatform("windows")]
    public static void Initialize(GlobalAppSettings appSettings)
    {
        ServiceName = appSettings.GetSnapshot().Get<string>("windowsService.name") ?? ServiceName;
        if (!Environment.UserInteractive)
            HostEnvironment.Type = HostEnvironmentType.WindowsService;
    }
}
