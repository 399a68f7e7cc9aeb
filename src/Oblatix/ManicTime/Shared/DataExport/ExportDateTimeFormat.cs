namespace Oblatix.ManicTime.Shared.DataExport;

/// <summary>
/// Declares no members, so its default value is 0.
/// </summary>
public enum ExportDateTimeFormat
{
}
