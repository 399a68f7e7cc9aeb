namespace Oblatix.ManicTime.Shared.StartupServices;

public sealed record StartupServiceStartResult(bool Succeeded, string? Error)
{
    /// <summary>
    /// One shared instance; Error is always null on success.
    /// </summary>
    public static StartupServiceStartResult Success { get; } = new(true, null);

    public static StartupServiceStartResult Failure(string error) => new(false, error);
}
