using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Starts the registered startup services in order and stops the started ones in reverse order.
/// </summary>
public class StartupServiceController
{
    private readonly IStartupService[] _services;
    private readonly List<IStartupService> _started = new();

    public StartupServiceController(IEnumerable<IStartupService> services)
    {
        _services = services.ToArray();
    }

    public async Task StartAllServicesAsync(CancellationToken cancellationToken)
    {
        foreach (var service in _services)
        {
            var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
            if (!result.Succeeded)
                throw new InvalidOperationException($"{service.GetType().Name} did not start: {result.Error}");

            lock (_started)
                _started.Add(service);
        }
    }

    /// <summary>
    /// Each service gets the timeout to stop; one that fails or is late is logged and left.
    /// </summary>
    public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        IStartupService[] started;
        lock (_started)
        {
            started = _started.AsEnumerable().Reverse().ToArray();
            _started.Clear();
        }

        foreach (var service in started)
        {
            try
            {
                using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeoutSource.CancelAfter(timeout);
                await service.StopAsync(timeoutSource.Token).WaitAsync(timeoutSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }
}
