namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

public sealed record ChangeLogSchemaType(string Name);

public sealed record ChangeLogSchema(ChangeLogSchemaType Type);
