using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

public sealed record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
{
    public const string FieldName = "timeInterval";

    /// <summary>
    /// Null unless both ends are given and the start is not after the end.
    /// </summary>
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset? startTime, DateTimeOffset? endTime)
    {
        // Equal ends are allowed, giving a zero-length interval.
        return startTime == null || endTime == null || startTime > endTime
            ? null
            : new ActivityTimeInterval(startTime.Value, endTime.Value);
    }

    public static ActivityTimeInterval? FromValues(EntityValues values)
    {
        // Values may hold the object itself or, after loading from JSON, a JObject; anything else
        // gives null.
        return values.GetValueOrDefault(FieldName) switch
        {
            ActivityTimeInterval interval => interval,
            JObject stored => stored.ToObject<ActivityTimeInterval>(),
            _ => null
        };
    }

    public KeyValuePair<string, object?> CreateFieldValue()
    {
        return new KeyValuePair<string, object?>(FieldName, this);
    }

    /// <summary>
    /// Intervals are half-open, so 9:00–10:00 and 10:00–11:00 do not overlap.
    /// </summary>
    public bool Overlaps(ActivityTimeInterval other)
    {
        return StartTime < other.EndTime && other.StartTime < EndTime;
    }
}
