namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// A service that the server starts after its composition and stops when it stops.
/// </summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
