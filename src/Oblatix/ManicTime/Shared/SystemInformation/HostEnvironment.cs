namespace Oblatix.ManicTime.Shared.SystemInformation;

public enum HostEnvironmentType
{
    Console,
    WindowsService
}

public static class HostEnvironment
{
    /// <summary>
    /// How the server runs; the start sets it.
    /// </summary>
    public static HostEnvironmentType Type { get; set; } = HostEnvironmentType.Console;
}
