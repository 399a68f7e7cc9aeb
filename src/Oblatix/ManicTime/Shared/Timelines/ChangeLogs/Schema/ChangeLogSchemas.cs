namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// ChangeLogSchema is a record, so instances with the same type name compare equal to these.
/// </summary>
public static class ChangeLogSchemas
{
    public static ChangeLogSchema Application { get; } = new(new ChangeLogSchemaType("Applications"));

    public static ChangeLogSchema Document { get; } = new(new ChangeLogSchemaType("Documents"));

    public static ChangeLogSchema ComputerUsage { get; } = new(new ChangeLogSchemaType("ComputerUsage"));

    public static ChangeLogSchema Tag { get; } = new(new ChangeLogSchemaType("Tags"));

    /// <summary>
    /// The tags that the server keeps for a user.
    /// </summary>
    public static ChangeLogSchema ServerTag { get; } = new(new ChangeLogSchemaType("ServerTags"));
}
