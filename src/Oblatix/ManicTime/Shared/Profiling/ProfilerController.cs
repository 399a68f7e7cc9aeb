using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling;

public static class ProfilerController
{
    /// <summary>
    /// Writes the profiled tasks to the application log, with the time the application ran.
    /// </summary>
    public static void Stop(Func<TimeSpan> getAppTime)
    {
        ApplicationLog.WriteInfo("Profiler after {0}:", getAppTime());
        foreach (var (name, total) in Profiler.GetTotals().OrderByDescending(a => a.Value.Duration))
            ApplicationLog.WriteInfo("{0}: {1} x, {2}", name, total.Count, total.Duration);
    }
}
