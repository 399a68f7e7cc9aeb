using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories;

/// <summary>
/// Changes a copy of the stored assignments; CommitAsync stores it.
/// </summary>
public class AssignmentUpdater : IDisposable
{
    /// <summary>
    /// All assignments live in one document, so a commit replaces the whole list.
    /// </summary>
    internal const string Collection = "assignments";
    internal const string DocumentId = "all";

    private readonly DocumentDatabase _documentDatabase;
    private readonly List<Assignment> _assignments;

    public AssignmentUpdater(DocumentDatabase documentDatabase, IEnumerable<Assignment> assignments)
    {
        _documentDatabase = documentDatabase;
        // A copy, so changes here do not touch the caller's sequence and nothing is stored before
        // CommitAsync.
        _assignments = assignments.ToList();
    }

    public IReadOnlyList<Assignment> Assignments => _assignments;

    public void Add(Assignment assignment)
    {
        _assignments.Add(assignment);
    }

    public void DeleteAll()
    {
        _assignments.Clear();
    }

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        // Removes every matching assignment, not just the first.
        _assignments.RemoveAll(a => predicate(a));
    }

    public Task CommitAsync(CancellationToken cancellationToken)
    {
        // Stores a snapshot array; later changes need another commit.
        return _documentDatabase.SaveAsync(Collection, DocumentId, _assignments.ToArray(), cancellationToken);
    }

    public void Dispose()
    {
    }
}
