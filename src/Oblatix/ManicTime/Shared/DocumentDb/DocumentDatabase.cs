using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// One SQLite file; each collection is a table of JSON documents with their id and update time.
/// Collection names come from the code, values are always parameters.
/// </summary>
public class DocumentDatabase
{
    private readonly string _connectionString;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly HashSet<string> _createdCollections = new();

    public DocumentDatabase(string path)
    {
        // Only the directory is created here; SQLite creates the file when it is first opened.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // With pooling off, closing a connection releases the file.
        _connectionString = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
    }

    public async Task<T[]> GetAllAsync<T>(string collection, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // Rows come back in insertion order. An update through the upsert keeps the row's rowid,
        // so an updated document keeps its place.
        command.CommandText = $"SELECT Json FROM \"{collection}\" ORDER BY rowid";
        var result = new List<T>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            result.Add(JsonConvert.DeserializeObject<T>(reader.GetString(0))!);
        return result.ToArray();
    }

    public async Task<T?> GetAsync<T>(string collection, string id, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT Json FROM \"{collection}\" WHERE Id = $id";
        command.Parameters.AddWithValue("$id", id);
        // No row gives null and therefore default(T).
        var json = (string?)await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return json == null ? default : JsonConvert.DeserializeObject<T>(json);
    }

    public async IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string collection, DocumentQuery query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT Id, UpdatedUtcTime FROM \"{collection}\"";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            yield return new DocumentMetadata(reader.GetString(0), DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc));
    }

    /// <summary>
    /// The next free integer id of the collection.
    /// </summary>
    public async Task<int> GetNextIdAsync(string collection, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // The ids are stored as text, so they are cast before taking the maximum. For example, ids
        // "1", "2" and "10" give 11, while comparing as text would pick "2". An empty collection
        // gives 1. Nothing is reserved: the number stays free until a document is saved under it.
        command.CommandText = $"SELECT COALESCE(MAX(CAST(Id AS INTEGER)), 0) + 1 FROM \"{collection}\"";
        return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
    }

    public async Task SaveAsync<T>(string collection, string id, T document, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // On an existing id, the JSON and the time are replaced in place and the rowid is kept.
        command.CommandText = $"INSERT INTO \"{collection}\" (Id, Json, UpdatedUtcTime) VALUES ($id, $json, $time) " +
                              "ON CONFLICT(Id) DO UPDATE SET Json = excluded.Json, UpdatedUtcTime = excluded.UpdatedUtcTime";
        command.Parameters.AddWithValue("$id", id);
        command.Parameters.AddWithValue("$json", JsonConvert.SerializeObject(document));
        command.Parameters.AddWithValue("$time", DateTime.UtcNow);
        await ExecuteWriteAsync(command, cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(string collection, string id, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"DELETE FROM \"{collection}\" WHERE Id = $id";
        command.Parameters.AddWithValue("$id", id);
        await ExecuteWriteAsync(command, cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAllAsync(string collection, CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"DELETE FROM \"{collection}\"";
        await ExecuteWriteAsync(command, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes from one instance run one at a time, while reads take no lock. A cancelled wait does
    /// not run the command.
    /// </summary>
    private async Task ExecuteWriteAsync(SqliteCommand command, CancellationToken cancellationToken)
    {
        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// The caller owns and disposes the returned connection. Each collection's table is created on
    /// its first use by this instance.
    /// </summary>
    private async Task<SqliteConnection> OpenAsync(string collection, CancellationToken cancellationToken)
    {
        var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        bool created;
        // The set is locked only around each access, because the table creation in between awaits.
        lock (_createdCollections)
            created = _createdCollections.Contains(collection);
        if (!created)
        {
            await using var command = connection.CreateCommand();
            // IF NOT EXISTS makes this harmless when two callers, or another instance, create the
            // same table.
            command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{collection}\" (Id TEXT PRIMARY KEY, Json TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL)";
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            lock (_createdCollections)
                _createdCollections.Add(collection);
        }

        return connection;
    }
}
