using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Settings;

public static class WorkTimeSettingsExtensions
{
    private const string CustomWorkTimeKey = "workTime.customWorkTime";

    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing entry yields a new empty list, not null. The setter writes the whole list back
        // under the same key.
        return snapshot.Get<List<CustomWorkTime>>(CustomWorkTimeKey) ?? new List<CustomWorkTime>();
    }

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTimes)
    {
        updater.Set(CustomWorkTimeKey, customWorkTimes);
    }
}
