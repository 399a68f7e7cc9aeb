namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// Work time that differs from the default for one user.
/// </summary>
public sealed record CustomWorkTime(int UserId, DayOfWeek[] Days, TimeSpan From, TimeSpan To);
