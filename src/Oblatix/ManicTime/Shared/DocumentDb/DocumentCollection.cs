namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// The documents of one collection, each stored under the id it carries.
/// </summary>
public abstract class DocumentCollection<T>
{
    private readonly DocumentDatabase _documentDatabase;
    private readonly string _collection;
    private readonly Func<T, string> _getId;

    /// <summary>
    /// getId must give a document the same id on every save, because saving replaces the stored
    /// document that has that id.
    /// </summary>
    protected DocumentCollection(DocumentDatabase documentDatabase, string collection, Func<T, string> getId)
    {
        _documentDatabase = documentDatabase;
        _collection = collection;
        _getId = getId;
    }

    public Task<T[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<T>(_collection, cancellationToken);
    }

    public Task SaveAsync(T document, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(_collection, _getId(document), document, cancellationToken);
    }

    public Task DeleteAsync(string id, CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAsync(_collection, id, cancellationToken);
    }

    protected Task DeleteAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAllAsync(_collection, cancellationToken);
    }

    /// <summary>
    /// All documents are loaded and the matching ones are deleted one by one. A failure part way
    /// through leaves the earlier deletions done.
    /// </summary>
    protected async Task DeleteWhereAsync(Func<T, bool> predicate, CancellationToken cancellationToken)
    {
        foreach (var document in (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(predicate))
            await DeleteAsync(_getId(document), cancellationToken).ConfigureAwait(false);
    }
}
