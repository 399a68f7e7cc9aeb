using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Shared.Timelines;

public sealed record Timeline(string TimelineKey, int OwnerId, ChangeLogSchema Schema, string? DeviceDisplayName, Change[] Entities)
{
    /// <summary>
    /// Only null falls back to defaultName; an empty name is returned as is.
    /// </summary>
    public string? GetDeviceDisplayName(string? defaultName)
    {
        return DeviceDisplayName ?? defaultName;
    }
}
