using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

internal class GlobalAppSettingsUpdater : GlobalAppSettingsSnapshot, IGlobalAppSettingsUpdater
{
    private readonly GlobalAppSettings _owner;
    private readonly JObject _root;
    private bool _disposed;

    public GlobalAppSettingsUpdater(GlobalAppSettings owner, JObject root, JObject section)
        : base(owner, section)
    {
        _owner = owner;
        _root = root;
    }

    /// <summary>
    /// Each dotted part except the last becomes an object, replacing any non-object already there.
    /// For example, Set("a.b", 1) over "a": 5 gives "a": {"b": 1}.
    /// </summary>
    public void Set(string key, object? value)
    {
        var parts = key.Split('.');
        var parent = Section;
        foreach (var part in parts[..^1])
        {
            if (parent[part] is not JObject child)
                parent[part] = child = new JObject();
            parent = child;
        }

        parent[parts[^1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
    }

    public void Delete(string key, DeleteOptions options)
    {
        // Removes the property that holds the token; a missing key changes nothing.
        Section.SelectToken(key)?.Parent?.Remove();
    }

    public IEnumerable<string> GetAllRootKeys()
    {
        return Section.Properties().Select(a => a.Name).ToArray();
    }

    /// <summary>
    /// The whole root is written, even when this updater edits a scope section.
    /// </summary>
    public Task CommitAsync(CancellationToken cancellationToken)
    {
        return _owner.CommitAsync(_root, cancellationToken);
    }

    /// <summary>
    /// Only the first call releases the lock, so a second Dispose cannot release another updater's
    /// hold.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _owner.ReleaseUpdater();
    }
}
