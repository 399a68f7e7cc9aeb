using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The server's settings: one JSON file. Its root object is the global scope; other scopes are
/// sections under "scopes". Updaters are taken one at a time and work on a copy until committed.
/// </summary>
public class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>
{
    private const string ScopesKey = "scopes";

    private readonly string _path;
    /// <summary>
    /// Only one updater exists at a time. Its Dispose releases this lock.
    /// </summary>
    private readonly SemaphoreSlim _updateLock = new(1, 1);
    private readonly Subject<IGlobalAppSettingsSnapshot> _committed = new();

    public GlobalAppSettings(string path)
    {
        _path = Path.GetFullPath(path);
    }

    public string SettingsDir => Path.GetDirectoryName(_path)!;

    /// <summary>
    /// The file is read and parsed on every call, so each snapshot shows the global scope as it is
    /// on disk.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot()
    {
        return new GlobalAppSettingsSnapshot(this, ReadRoot());
    }

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
    {
        return GetUpdaterAsync(null, cancellationToken);
    }

    /// <summary>
    /// Without scopes the updater edits the global scope; otherwise the section of the first scope.
    /// </summary>
    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[]? scopes = null, CancellationToken cancellationToken = default)
    {
        // The lock stays held until the returned updater is disposed. An updater that is never
        // disposed blocks all later updaters.
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var root = ReadRoot();
            // Only the first scope is used; any further scopes are ignored.
            var scope = scopes?.FirstOrDefault();
            var section = scope == null ? root : GetScopeSection(root, scope);
            return new GlobalAppSettingsUpdater(this, root, section);
        }
        catch
        {
            // No updater exists to release the lock, so it is released here.
            _updateLock.Release();
            throw;
        }
    }

    public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer)
    {
        return _committed.Subscribe(observer);
    }

    /// <summary>
    /// Committing does not release the lock. Observers get a deep copy, so later edits through the
    /// updater do not reach them.
    /// </summary>
    internal async Task CommitAsync(JObject root, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(SettingsDir);
        var temporaryPath = _path + ".tmp";
        // The text goes to a temporary file first and then replaces the settings file, so readers
        // never see a half-written file.
        await File.WriteAllTextAsync(temporaryPath, root.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
        File.Move(temporaryPath, _path, true);
        _committed.OnNext(new GlobalAppSettingsSnapshot(this, (JObject)root.DeepClone()));
    }

    internal void ReleaseUpdater()
    {
        _updateLock.Release();
    }

    /// <summary>
    /// A missing file or whitespace gives an empty object, while malformed JSON throws.
    /// </summary>
    private JObject ReadRoot()
    {
        if (!File.Exists(_path))
            return new JObject();

        var text = File.ReadAllText(_path);
        return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
    }

    private static JObject GetScopeSection(JObject root, SettingsScope scope)
    {
        if (root[ScopesKey] is not JObject scopes)
            root[ScopesKey] = scopes = new JObject();

        // For example, SettingsScope("team", "7") becomes the key "team/7". A missing section is
        // created in root and is written out on commit.
        var key = scope.Type + "/" + scope.Id;
        if (scopes[key] is not JObject section)
            scopes[key] = section = new JObject();

        return section;
    }
}
