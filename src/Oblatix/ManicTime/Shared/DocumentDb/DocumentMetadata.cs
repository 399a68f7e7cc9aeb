namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// Record equality compares both Id and UpdatedUtcTime; the type does not check DateTime.Kind.
/// </summary>
public sealed record DocumentMetadata(string Id, DateTime UpdatedUtcTime);
