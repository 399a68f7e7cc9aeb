namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Changes a copy of one settings scope; nothing is written until CommitAsync. Disposing it lets
/// the next updater in.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string key, object? value);

    void Delete(string key, DeleteOptions options);

    IEnumerable<string> GetAllRootKeys();

    Task CommitAsync(CancellationToken cancellationToken);
}
