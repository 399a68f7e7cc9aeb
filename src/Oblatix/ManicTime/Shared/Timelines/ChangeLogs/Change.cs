namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// An entity of a timeline with its values.
/// </summary>
public sealed record Change(string EntityId, EntityValues Values);
