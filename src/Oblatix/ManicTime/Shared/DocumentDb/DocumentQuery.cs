namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// Selects the documents of a collection; All selects every one.
/// </summary>
public sealed class DocumentQuery
{
    public static DocumentQuery All { get; } = new();
}
