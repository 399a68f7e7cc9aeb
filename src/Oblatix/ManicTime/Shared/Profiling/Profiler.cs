using System.Collections.Concurrent;
using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Counts how often named tasks ran and how long they took in all.
/// </summary>
public static class Profiler
{
    private static readonly ConcurrentDictionary<string, (int Count, TimeSpan Duration)> Totals = new();

    /// <summary>
    /// Timing starts here and is recorded only when the result is disposed; a task never disposed
    /// is not counted.
    /// </summary>
    public static IDisposable Task(string name, object? data = null)
    {
        return new ProfilerTask(name);
    }

    public static IDisposable NewTask(string name)
    {
        return Task(name);
    }

    internal static IReadOnlyDictionary<string, (int Count, TimeSpan Duration)> GetTotals()
    {
        // A copy, so callers can enumerate it while tasks keep finishing.
        return new Dictionary<string, (int Count, TimeSpan Duration)>(Totals);
    }

    private sealed class ProfilerTask(string name) : IDisposable
    {
        private readonly long _started = Stopwatch.GetTimestamp();

        public void Dispose()
        {
            var duration = Stopwatch.GetElapsedTime(_started);
            // Totals per name add up: runs of 30 ms and 50 ms give (2, 80 ms). Under contention
            // the update may run more than once, but only one result is stored.
            Totals.AddOrUpdate(name, (1, duration), (_, total) => (total.Count + 1, total.Duration + duration));
        }
    }
}
