namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// Server-side screenshot storage. A null Dir means the default folder under the data folder.
/// </summary>
public sealed record ScreenshotsSettings(bool Enabled, string? Dir, int? KeepCount, int? KeepDays, bool Configured);
