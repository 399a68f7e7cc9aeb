namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// An async lock per key: holders of the same key wait for each other, other keys run freely.
/// An acquisition is held until its holder disposes it (externally released).
/// </summary>
public class AsyncLockWithKey
{
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new();

    public AsyncLockWithKey(bool externallyLockAcquisition)
    {
    }

    public async Task<IDisposable> AcquireAsync(string key, CancellationToken cancellationToken)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            var entry = _locks.GetValueOrDefault(key);
            semaphore = entry.Semaphore ?? new SemaphoreSlim(1, 1);
            _locks[key] = (semaphore, entry.Users + 1);
        }

        try
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Leave(key);
            throw;
        }

        return new Acquisition(() =>
        {
            semaphore.Release();
            Leave(key);
        });
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (entry.Users == 1)
                _locks.Remove(key);
            else
                _locks[key] = (entry.Semaphore, entry.Users - 1);
        }
    }

    private sealed class Acquisition(Action release) : IDisposable
    {
        private Action? _release = release;

        public void Dispose()
        {
            Interlocked.Exchange(ref _release, null)?.Invoke();
        }
    }
}
