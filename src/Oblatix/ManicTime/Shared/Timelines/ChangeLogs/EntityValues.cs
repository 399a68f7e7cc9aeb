namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The named values of a timeline entity.
/// </summary>
public class EntityValues : Dictionary<string, object?>
{
    public EntityValues()
    {
    }

    public EntityValues(IEnumerable<KeyValuePair<string, object?>> values)
        : base(values)
    {
    }

    /// <summary>
    /// Keeps the values that are not null; null when none is left.
    /// </summary>
    public static EntityValues? CreateNonNullValues(IEnumerable<KeyValuePair<string, object?>> values)
    {
        var nonNullValues = new EntityValues(values.Where(a => a.Value != null));
        return nonNullValues.Count == 0 ? null : nonNullValues;
    }
}
